/*
 * Maps a fragment-entry row of defect_fragment_import, holding cell input and defect counts by
 * cause for one workstation, area, line, shift and shift date. The table is declared with
 * AllProperties = true, and only Key carries an explicit Column, mapped to _key.
 */
using Apewer.Source;
using System;

namespace Warehouse.DAL.Report
{
    /// <summary>碎片录入（mes_main.defect_fragment_import）：按机台和班次登记的电池片投入与各类碎片数量。</summary>
    [Serializable]
    [Table("defect_fragment_import", AllProperties = true)]
    public class DefectFragmentImport
    {
        [Column("_key", ColumnType.NVarChar, 191)]
        public string Key { get; set; }
        public long Id { get; set; }
        public long Created { get; set; }
        public long Updated { get; set; }
        public string WksId { get; set; }
        public string AreaCode { get; set; }
        public string LineCode { get; set; }
        public string ShiftType { get; set; }
        public string ShiftDate { get; set; }
        public string modSize { get; set; }
        public string cellSize { get; set; }
        public string celltype { get; set; }
        public string cellsupplier { get; set; }
        public int CellInput { get; set; }
        public int PurchaseDefect { get; set; }
        public int MachineDefect { get; set; }
        public int ArtificialDefect { get; set; }
        public int WeldBefore { get; set; }
        public int BunchBackDefect { get; set; }
        public int LaminateDefect { get; set; }
        public int WeldAfter { get; set; }
        /// <summary>
        /// TotalDefect is a stored field; nothing here derives it from the other defect counts.
        /// </summary>
        public int TotalDefect { get; set; }
    }
}
