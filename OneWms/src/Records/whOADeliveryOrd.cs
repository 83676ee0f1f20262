using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_oa_delivery_ord; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_oa_delivery_ord", "wh")]
    public class whOADeliveryOrd : RmRecord
    {
        [Column]
        public int DeliveryType { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OrdNo { get; set; }
    }
}
