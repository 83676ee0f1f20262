/*
 * Maps a head row of velvetor_delivery_plan: a bill code, a Dispatched count, a profile string and
 * a delivery order key. Its Lines array has no Column attribute and holds DeliveryPlanLine rows,
 * which carry a HeadKey.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Velvetor
{

    [Table("velvetor_delivery_plan", "mes_group")]
    public class DeliveryPlan : RecordBase
    {
        [Column("bill_code", ColumnType.NVarChar, 191)]
        public string BillCode { get; set; }

        /// <summary>
        /// The deleted mark is kept as a string in the _deleted column, not as a bool.
        /// </summary>
        [Column("_deleted", ColumnType.NVarChar, 191)]
        public string Deleted { get; set; }

        [Column("Dispatched", ColumnType.Long)]
        public long Dispatched { get; set; }

        public DeliveryPlanLine[] Lines { get; set; }

        [Column("Profile", ColumnType.NVarChar, 191)]
        public string Profile { get; set; }

        [Column("delivery_order_key", ColumnType.NVarChar, 191)]
        public string DeliveryOrderKey { get; set; }

        public static implicit operator bool(DeliveryPlan record) => record != null;
    }

}
