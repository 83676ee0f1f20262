using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Account
{

    [Table("oamaterialsale", "mes_group")]
    public class OAMaterialSale : RecordBase
    {
        [Column("branchId", ColumnType.NVarChar, 191)]
        public string branchId { get; set; }

        [Column("deliveryTime", ColumnType.Long)]
        public long deliveryTime { get; set; }

        [Column("materialDetail", ColumnType.NVarChar, 191)]
        public string materialDetail { get; set; }

        [Column("saleNo", ColumnType.NVarChar, 191)]
        public string saleNo { get; set; }

        public static implicit operator bool(OAMaterialSale record) => record != null;
    }

}
