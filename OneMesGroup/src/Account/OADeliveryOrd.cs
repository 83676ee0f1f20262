/*
 * Order header model in oadeliveryord of the mes_group store, with branch id, order number and
 * long-valued DeliveryTime and DeliveryType columns. deliveryDetail is the only property without a
 * Column attribute.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Account
{

    [Table("oadeliveryord", "mes_group")]
    public class OADeliveryOrd : RecordBase
    {
        [Column("branch_id", ColumnType.NVarChar, 191)]
        public string BranchId { get; set; }

        /// <summary>发货通知单明细（随请求提交，另存于明细表）。</summary>
        public List<OADeliveryOrdDetail> deliveryDetail { get; set; }

        [Column("DeliveryTime", ColumnType.Long)]
        public long DeliveryTime { get; set; }

        [Column("DeliveryType", ColumnType.Long)]
        public long DeliveryType { get; set; }

        [Column("ord_no", ColumnType.NVarChar, 191)]
        public string OrdNo { get; set; }

        public static implicit operator bool(OADeliveryOrd record) => record != null;
    }

}
