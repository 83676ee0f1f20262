/*
 * Declares a record for the boxiqc table that holds batch, branch, contract party and receiving
 * batch identifiers together with a result string. It sits in the One.MesGroup namespace rather
 * than One.MesGroup.Business, unlike most of its folder neighbours.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup
{

    [Table("boxiqc", "mes_group")]
    public class BoxIQC : RecordBase
    {
        [Column("batch_id", ColumnType.NVarChar, 191)]
        public string batch_id { get; set; }

        [Column("branch_id", ColumnType.NVarChar, 191)]
        public string branch_id { get; set; }

        [Column("contract_party", ColumnType.NVarChar, 191)]
        public string contract_party { get; set; }

        [Column("contract_party_branch", ColumnType.NVarChar, 191)]
        public string contract_party_branch { get; set; }

        [Column("receiving_batch_no", ColumnType.NVarChar, 191)]
        public string receiving_batch_no { get; set; }

        /// <summary>
        /// The result is free text, and this class restricts it to no fixed set of values.
        /// </summary>
        [Column("result", ColumnType.NVarChar, 191)]
        public string result { get; set; }

        [Column("zjgch", ColumnType.NVarChar, 191)]
        public string zjgch { get; set; }

        public static implicit operator bool(BoxIQC record) => record != null;
    }

}
