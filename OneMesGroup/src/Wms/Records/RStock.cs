/*
 * Maps one rm_stock row onto properties tied to columns: code, name, type, area, factory, creator,
 * status and an old_id number. RmRecord adds rm_profile and a bool conversion that is true for any
 * non-null instance.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_stock; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_stock", "rm")]
    public class RStock : RmRecord
    {
        /// <summary>
        /// OldID is the only property here whose column name is given explicitly, as old_id, so
        /// renaming the property leaves the column unchanged.
        /// </summary>
        [Column("old_id", ColumnType.Long)]
        public long OldID { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Area { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CreateTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CreateUserName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Factory { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Name { get; set; }

        [Column(ColumnType.Integer)]
        public int Status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Type { get; set; }
    }
}
