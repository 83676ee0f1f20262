/*
 * Declares a contract record for the biz_contract table with contract number, type, customer,
 * number, an Mw string and a remark, plus creator, enabled, source and sync fields. It sits in
 * One.MesGroup, while ContractChangeLog, which repeats the same descriptive fields, sits in
 * One.MesGroup.Business.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup
{

    [Table("biz_contract", "mes_group")]
    public class Contract : RecordBase
    {
        [Column("contract_no", ColumnType.NVarChar, 191)]
        public string ContractNo { get; set; }

        [Column("creator", ColumnType.NVarChar, 191)]
        public string Creator { get; set; }

        [Column("creator_id", ColumnType.NVarChar, 191)]
        public string CreatorId { get; set; }

        [Column("customer", ColumnType.NVarChar, 191)]
        public string Customer { get; set; }

        [Column("enabled", ColumnType.Long)]
        public int Enabled { get; set; }

        [Column("if_engineer", ColumnType.Long)]
        public int ifEngineer { get; set; }

        [Column("mw", ColumnType.NVarChar, 191)]
        public string Mw { get; set; }

        [Column("number", ColumnType.Long)]
        public long Number { get; set; }

        [Column("remark", ColumnType.NVarChar, 191)]
        public string Remark { get; set; }

        [Column("source", ColumnType.Long)]
        public int Source { get; set; }

        /// <summary>
        /// SyncStamp and SyncTime are separate columns, one numeric and one text, and nothing in
        /// this class keeps them in step.
        /// </summary>
        [Column("sync_stamp", ColumnType.Long)]
        public long SyncStamp { get; set; }

        [Column("sync_time", ColumnType.NVarChar, 191)]
        public string SyncTime { get; set; }

        [Column("type", ColumnType.NVarChar, 191)]
        public string Type { get; set; }

        public static implicit operator bool(Contract record) => record != null;
    }

}
