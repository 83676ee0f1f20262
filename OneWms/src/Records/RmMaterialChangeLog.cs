/*
 * Maps a row of rm_material_change_log in the rm schema: a material change header with bill date
 * and number, old and new material code, operators, user key, NccCgeneralhid and NccReturnNO.
 * Every property is NVarChar of length 191, including bill_date.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_material_change_log; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_material_change_log", "rm")]
    public class RmMaterialChangeLog : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string bill_date { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccCgeneralhid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccReturnNO { get; set; }

        /// <summary>
        /// new_material_code and old_material_code put an underscore before code, while
        /// RmMaterialChangeDetailLog spells them new_materialcode and old_materialcode.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string new_material_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string old_material_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operators { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string user_key { get; set; }
    }
}
