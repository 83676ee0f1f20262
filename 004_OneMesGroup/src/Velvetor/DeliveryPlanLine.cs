using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Velvetor
{

    [Table("velvetor_delivery_plan_line", "mes_group")]
    public class DeliveryPlanLine : RecordBase
    {
        [Column("LineIndex", ColumnType.NVarChar, 191)]
        public string LineIndex { get; set; }

        public static implicit operator bool(DeliveryPlanLine record) => record != null;
    }

}
