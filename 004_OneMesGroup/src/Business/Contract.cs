using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup
{

    [Table("biz_contract", "mes_group")]
    public class Contract : RecordBase
    {
        [Column("ContractNo", ColumnType.NVarChar, 191)]
        public string ContractNo { get; set; }

        [Column("Creator", ColumnType.NVarChar, 191)]
        public string Creator { get; set; }

        [Column("CreatorId", ColumnType.NVarChar, 191)]
        public string CreatorId { get; set; }

        [Column("Customer", ColumnType.NVarChar, 191)]
        public string Customer { get; set; }

        [Column("Enabled", ColumnType.Long)]
        public int Enabled { get; set; }

        [Column("ifEngineer", ColumnType.Long)]
        public int ifEngineer { get; set; }

        [Column("Mw", ColumnType.NVarChar, 191)]
        public string Mw { get; set; }

        [Column("Number", ColumnType.Long)]
        public long Number { get; set; }

        [Column("Remark", ColumnType.NVarChar, 191)]
        public string Remark { get; set; }

        [Column("Source", ColumnType.Long)]
        public int Source { get; set; }

        [Column("SyncStamp", ColumnType.Long)]
        public long SyncStamp { get; set; }

        [Column("SyncTime", ColumnType.NVarChar, 191)]
        public string SyncTime { get; set; }

        [Column("Type", ColumnType.NVarChar, 191)]
        public string Type { get; set; }

        public static implicit operator bool(Contract record) => record != null;
    }

}
