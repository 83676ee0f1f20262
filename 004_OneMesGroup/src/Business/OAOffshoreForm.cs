using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Business
{

    [Table("oaoffshoreform", "mes_group")]
    public class OAOffshoreForm : RecordBase
    {
        [Column("containerNo", ColumnType.NVarChar, 191)]
        public string containerNo { get; set; }

        [Column("ContractPartyBranch", ColumnType.NVarChar, 191)]
        public string ContractPartyBranch { get; set; }

        [Column("exFactoryStatus", ColumnType.NVarChar, 191)]
        public string exFactoryStatus { get; set; }

        public static implicit operator bool(OAOffshoreForm record) => record != null;
    }

}
