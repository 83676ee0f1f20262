using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Velvetor
{

    [Table("velvetor_delivery_plan", "mes_group")]
    public class DeliveryPlan : RecordBase
    {
        [Column("BillCode", ColumnType.NVarChar, 191)]
        public string BillCode { get; set; }

        [Column("Deleted", ColumnType.NVarChar, 191)]
        public string Deleted { get; set; }

        [Column("Dispatched", ColumnType.Long)]
        public int Dispatched { get; set; }

        public DeliveryPlanLine[] Lines { get; set; }

        [Column("Profile", ColumnType.NVarChar, 191)]
        public string Profile { get; set; }

        public static implicit operator bool(DeliveryPlan record) => record != null;
    }

}
