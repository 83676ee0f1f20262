/*
 * Declares a supplier record for biz_supplier that stores a company key plus country, region,
 * status and type, and exposes Id and Enabled as read-only computed values.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Business
{

    /// <summary>供应商；名称、编码等在所属的公司中。</summary>
    [Table("biz_supplier", "mes_group")]
    public class Supplier : RecordBase
    {
        public string Id => Key;

        [Column("company_key", ColumnType.NVarChar, 191)]
        public string CompanyKey { get; set; }

        /// <summary>所属的公司，由服务填写。</summary>
        public Company Company { get; set; }

        [Column("country", ColumnType.NVarChar, 191)]
        public string Country { get; set; }

        [Column("region", ColumnType.NVarChar, 191)]
        public string Region { get; set; }

        /// <summary>状态，1 为启用。</summary>
        [Column("status", ColumnType.Long)]
        public long Status { get; set; }

        /// <summary>
        /// True only when Status is exactly 1; 0, 2 or any other value reads as not enabled.
        /// </summary>
        public bool Enabled => Status == 1;

        [Column("type", ColumnType.NVarChar, 191)]
        public string Type { get; set; }

        [Column("type_desc", ColumnType.NVarChar, 191)]
        public string TypeDesc { get; set; }

        public static implicit operator bool(Supplier record) => record != null;
    }

}
