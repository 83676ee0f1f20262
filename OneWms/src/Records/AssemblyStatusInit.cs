/*
 * Maps a row of wh's wh_assembly_status_init table: one module's serial, pallet, work order, sale
 * order, product, power grade and grade texts for a plant, plus an ApplyId.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_assembly_status_init; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_assembly_status_init", "wh")]
    public class AssemblyStatusInit : OneRecordStamp
    {
        /// <summary>厂区。</summary>
        [Column("profile", ColumnType.NVarChar, 191)]
        public string Profile { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ApplyId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CurrentGrade { get; set; }

        /// <summary>
        /// Four grade texts are kept side by side: current, EL, exterior and final. Nothing here
        /// derives one from another.
        /// </summary>
        [Column("el_grade", ColumnType.NVarChar, 191)]
        public string ElGrade { get; set; }

        [Column("exterior_grade", ColumnType.NVarChar, 191)]
        public string ExteriorGrade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string FinalGrade { get; set; }

        /// <summary>
        /// The pallet is stored both as a key and as a number.
        /// </summary>
        [Column("pallet_key", ColumnType.NVarChar, 191)]
        public string PalletKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string PalletNbr { get; set; }

        /// <summary>
        /// PowerGrade is the only int column, and it declares no column type.
        /// </summary>
        [Column]
        public int PowerGrade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ProductCode { get; set; }

        [Column("sale_order", ColumnType.NVarChar, 191)]
        public string SaleOrder { get; set; }

        [Column("serial_nbr", ColumnType.NVarChar, 191)]
        public string SerialNbr { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string WorkOrder { get; set; }
    }
}
