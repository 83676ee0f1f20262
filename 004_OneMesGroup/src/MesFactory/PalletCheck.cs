using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesFactory
{

    [Table("palletcheck", "mes_group")]
    public class PalletCheck : RecordBase
    {
        [Column("create_time", ColumnType.NVarChar, 191)]
        public string create_time { get; set; }

        public static implicit operator bool(PalletCheck record) => record != null;
    }

}
