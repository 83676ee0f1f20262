using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Account
{

    [Table("oadeliveryord", "mes_group")]
    public class OADeliveryOrd : RecordBase
    {
        [Column("BranchId", ColumnType.NVarChar, 191)]
        public string BranchId { get; set; }

        [Column("deliveryDetail", ColumnType.NVarChar, 191)]
        public string deliveryDetail { get; set; }

        [Column("DeliveryTime", ColumnType.Long)]
        public long DeliveryTime { get; set; }

        [Column("DeliveryType", ColumnType.NVarChar, 191)]
        public string DeliveryType { get; set; }

        [Column("OrdNo", ColumnType.NVarChar, 191)]
        public string OrdNo { get; set; }

        public static implicit operator bool(OADeliveryOrd record) => record != null;
    }

}
