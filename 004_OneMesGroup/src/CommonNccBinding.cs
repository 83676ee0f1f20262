using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup
{

    [Table("commonnccbinding", "mes_group")]
    public class CommonNccBinding : RecordBase
    {
        [Column("BizKey", ColumnType.NVarChar, 191)]
        public string BizKey { get; set; }

        [Column("BizTable", ColumnType.NVarChar, 191)]
        public string BizTable { get; set; }

        [Column("NccBill", ColumnType.NVarChar, 191)]
        public string NccBill { get; set; }

        [Column("NccHid", ColumnType.NVarChar, 191)]
        public string NccHid { get; set; }

        [Column("NccMessage", ColumnType.NVarChar, 191)]
        public string NccMessage { get; set; }

        [Column("NccSuccess", ColumnType.NVarChar, 191)]
        public string NccSuccess { get; set; }

        [Column("Remark", ColumnType.NVarChar, 191)]
        public string Remark { get; set; }

        public static implicit operator bool(CommonNccBinding record) => record != null;
    }

}
