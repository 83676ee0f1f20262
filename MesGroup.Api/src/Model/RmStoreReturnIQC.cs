/*
 * Maps one row of mes_group.rm_store_return_iqc, an inspection record for returned material keyed
 * by stock return number and batch, to a RecordBase subclass through Apewer.Source Table and
 * Column attributes.
 */
using Apewer.Source;

namespace One.MesGroup
{
    /// <summary>材料退库检验单。</summary>
    [Table("rm_store_return_iqc", "mes_group")]
    public class RmStoreReturnIQC : RecordBase
    {
        [Column("stock_return_no", ColumnType.NVarChar, 191)]
        public string StockReturnNo { get; set; }

        [Column("p_batch_no", ColumnType.NVarChar, 191)]
        public string PBatchNo { get; set; }

        [Column("branch_id", ColumnType.NVarChar, 191)]
        public string branch_id { get; set; }

        [Column("contract_party", ColumnType.NVarChar, 191)]
        public string contract_party { get; set; }

        [Column("contract_party_branch", ColumnType.NVarChar, 191)]
        public string contract_party_branch { get; set; }

        /// <summary>
        /// The inspection result is kept as free text of up to 191 characters, and no set of
        /// allowed values is enforced here.
        /// </summary>
        [Column("result", ColumnType.NVarChar, 191)]
        public string result { get; set; }
    }
}
