using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Business
{

    /// <summary>
    /// Declares a record for the oaoffshoreform table that holds a container number, a contract
    /// party branch and an integer ex-factory status.
    /// </summary>
    [Table("oaoffshoreform", "mes_group")]
    public class OAOffshoreForm : RecordBase
    {
        [Column("container_no", ColumnType.NVarChar, 191)]
        public string containerNo { get; set; }

        [Column("contract_party_branch", ColumnType.NVarChar, 191)]
        public string ContractPartyBranch { get; set; }

        /// <summary>
        /// The only non-text column here; this class defines no set of allowed values for it.
        /// </summary>
        [Column("ex_factory_status", ColumnType.Integer)]
        public int exFactoryStatus { get; set; }

        public static implicit operator bool(OAOffshoreForm record) => record != null;
    }

}
