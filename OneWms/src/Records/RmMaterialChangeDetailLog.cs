/*
 * Maps a row of rm_material_change_detail_log in the rm schema: one line of a material change with
 * batch and new batch, old and new material code, quantity, operators and user key, under a
 * parent_key. qty is the only numeric property, a double.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_material_change_detail_log; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_material_change_detail_log", "rm")]
    public class RmMaterialChangeDetailLog : RmRecord
    {
        /// <summary>
        /// batchno and newbatchno are separate columns, as are old_materialcode and
        /// new_materialcode, so one row holds both values of each pair.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string batchno { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string new_materialcode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string newbatchno { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string old_materialcode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operators { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string parent_key { get; set; }

        [Column]
        public double qty { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string user_key { get; set; }
    }
}
