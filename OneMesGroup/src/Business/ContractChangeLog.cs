/*
 * Declares a change-log record for biz_contract_change_log that repeats a contract's descriptive
 * fields along with the kind of change, the updater and an update stamp.
 */
using Apewer.Source;

namespace One.MesGroup.Business
{

    /// <summary>合同的变更记录。</summary>
    [Table("biz_contract_change_log", "mes_group")]
    public class ContractChangeLog : RecordBase
    {
        /// <summary>变更类型（0 新增，1 编辑）。</summary>
        [Column("change_type", ColumnType.Integer)]
        public int ChangeType { get; set; }

        /// <summary>
        /// A log row links to its contract only through this contract number string, not through a
        /// record key, so several log rows can share one number.
        /// </summary>
        [Column("contract_no", ColumnType.NVarChar, 191)]
        public string ContractNo { get; set; }

        [Column("type", ColumnType.NVarChar, 191)]
        public string Type { get; set; }

        [Column("customer", ColumnType.NVarChar, 191)]
        public string Customer { get; set; }

        [Column("number", ColumnType.Long)]
        public long Number { get; set; }

        [Column("mw", ColumnType.NVarChar, 191)]
        public string Mw { get; set; }

        [Column("remark", ColumnType.NVarChar, 191)]
        public string Remark { get; set; }

        [Column("updator_id", ColumnType.NVarChar, 191)]
        public string UpdatorId { get; set; }

        [Column("updator", ColumnType.NVarChar, 191)]
        public string Updator { get; set; }

        [Column("update_stamp", ColumnType.Long)]
        public long UpdateStamp { get; set; }
    }

}
