using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Business
{

    [Table("biz_supplier", "mes_group")]
    public class Supplier : RecordBase
    {
        [Column("Company", ColumnType.Long)]
        public bool Company { get; set; }

        [Column("CompanyKey", ColumnType.NVarChar, 191)]
        public string CompanyKey { get; set; }

        [Column("Country", ColumnType.NVarChar, 191)]
        public string Country { get; set; }

        [Column("Region", ColumnType.NVarChar, 191)]
        public string Region { get; set; }

        [Column("Status", ColumnType.Long)]
        public long Status { get; set; }

        [Column("Type", ColumnType.NVarChar, 191)]
        public string Type { get; set; }

        [Column("TypeDesc", ColumnType.NVarChar, 191)]
        public string TypeDesc { get; set; }

        public static implicit operator bool(Supplier record) => record != null;
    }

}
