/*
 * Declares an OA department record for the oa_department table. It stores its own id column
 * alongside the inherited record key, and keeps supdepid, subcompanyid1, the profile and the
 * created, modified and canceled values as text.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Business
{

    /// <summary>OA 部门（由 OA 同步，也由开放接口维护）。</summary>
    [Table("oa_department", "mes_group")]
    public class Department : RecordBase
    {
        [Column("canceled", ColumnType.NVarChar, 191)]
        public string canceled { get; set; }

        [Column("created", ColumnType.NVarChar, 191)]
        public string created { get; set; }

        [Column("departmentcode", ColumnType.NVarChar, 191)]
        public string departmentcode { get; set; }

        [Column("departmentmark", ColumnType.NVarChar, 191)]
        public string departmentmark { get; set; }

        [Column("departmentname", ColumnType.NVarChar, 191)]
        public string departmentname { get; set; }

        [Column("id", ColumnType.NVarChar, 191)]
        public string id { get; set; }

        [Column("modified", ColumnType.NVarChar, 191)]
        public string modified { get; set; }

        /// <summary>
        /// status is a long and canceled is a separate text column; the two are independent, and
        /// neither is derived from the other.
        /// </summary>
        [Column("status", ColumnType.Long)]
        public long status { get; set; }

        [Column("subcompanyid1", ColumnType.NVarChar, 191)]
        public string subcompanyid1 { get; set; }

        [Column("supdepid", ColumnType.NVarChar, 191)]
        public string supdepid { get; set; }

        /// <summary>
        /// WmsProfile maps to the column wms_profile, the same column name that User uses for its
        /// profile property.
        /// </summary>
        [Column("wms_profile", ColumnType.NVarChar, 191)]
        public string WmsProfile { get; set; }

        public static implicit operator bool(Department record) => record != null;
    }

}
