/*
 * Maps one rm_outsource_material_detail row onto properties tied to columns: a line_id, a material
 * code, owner code and type, units, a parent_key text, and two quantities. RmRecord adds
 * rm_profile and a bool conversion that is true for any non-null instance.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_outsource_material_detail; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_outsource_material_detail", "rm")]
    public class ROutsourceMaterialsDetail : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string astunit_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string change_rate { get; set; }

        /// <summary>
        /// issued_quantity and shoud_issued are separate doubles, and nothing in this class relates
        /// one to the other.
        /// </summary>
        [Column]
        public double issued_quantity { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string line_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string material_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string owner_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string owner_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string parent_key { get; set; }

        [Column]
        public double shoud_issued { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string unit_id { get; set; }
    }
}
