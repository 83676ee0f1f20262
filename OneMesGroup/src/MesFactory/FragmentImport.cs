/*
 * Maps fragment entry rows in mes_factory, one per wks and shift. Each row holds the location
 * (wks, area, line), the shift type, description and date, and the cell spec, size, type and
 * supplier. It then holds the cell input and the fragment counts by cause, all as Long columns.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>碎片录入：MES 中按机台和班次登记的电池片投入与各类碎片数量。</summary>
    [Serializable]
    [Table("frag_import", "mes_factory")]
    public class FragmentImport : FactoryRecord
    {

        /// <summary>
        /// A numeric column of its own, separate from the inherited key.
        /// </summary>
        [Column("id", ColumnType.Long)]
        public long ID { get; set; }

        [Column("wks_id", ColumnType.NVarChar, 191)]
        public string wks_id { get; set; }

        [Column("wks_desc", ColumnType.NVarChar, 191)]
        public string wks_desc { get; set; }

        [Column("area_code", ColumnType.NVarChar, 191)]
        public string area_code { get; set; }

        [Column("area_desc", ColumnType.NVarChar, 191)]
        public string area_desc { get; set; }

        [Column("line_id", ColumnType.NVarChar, 191)]
        public string line_id { get; set; }

        [Column("line_desc", ColumnType.NVarChar, 191)]
        public string line_desc { get; set; }

        /// <summary>
        /// Stored as text here, whereas MatBindLog stores shift_type as Long.
        /// </summary>
        [Column("shift_type", ColumnType.NVarChar, 191)]
        public string shift_type { get; set; }

        [Column("shift_desc", ColumnType.NVarChar, 191)]
        public string shift_desc { get; set; }

        /// <summary>
        /// The date is held as text.
        /// </summary>
        [Column("shift_date", ColumnType.NVarChar, 191)]
        public string shift_date { get; set; }

        [Column("prd_spec", ColumnType.NVarChar, 191)]
        public string prd_spec { get; set; }

        [Column("cell_size", ColumnType.NVarChar, 191)]
        public string cell_size { get; set; }

        [Column("cell_type", ColumnType.NVarChar, 191)]
        public string cell_type { get; set; }

        [Column("cell_supcode", ColumnType.NVarChar, 191)]
        public string cell_supcode { get; set; }

        [Column("cell_supdesc", ColumnType.NVarChar, 191)]
        public string cell_supdesc { get; set; }

        /// <summary>
        /// The count of cells fed in, held as Long like every count below.
        /// </summary>
        [Column("cell_input", ColumnType.Long)]
        public long cell_input { get; set; }

        [Column("purchase_defect", ColumnType.Long)]
        public long purchase_defect { get; set; }

        [Column("machine_defect", ColumnType.Long)]
        public long machine_defect { get; set; }

        [Column("artificial_defect", ColumnType.Long)]
        public long artificial_defect { get; set; }

        [Column("weld_before", ColumnType.Long)]
        public long weld_before { get; set; }

        /// <summary>
        /// The column name keeps its mixed case and must match the table as written.
        /// </summary>
        [Column("bunchBack_defect", ColumnType.Long)]
        public long bunchBack_defect { get; set; }

        [Column("laminate_defect", ColumnType.Long)]
        public long laminate_defect { get; set; }

        [Column("weld_after", ColumnType.Long)]
        public long weld_after { get; set; }

        /// <summary>
        /// Stored as given. Nothing here keeps it equal to the sum of the other counts.
        /// </summary>
        [Column("total_defect", ColumnType.Long)]
        public long total_defect { get; set; }

    }

}
