using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class RReceivingLog
    {
        public string AllocationNo { get; set; }

        public string CreateTime { get; set; }

        public string CreateUser { get; set; }

        public string DateStr { get; set; }

        public double FormerReceiveNum { get; set; }

        public string MaterialCode { get; set; }

        public string MaterialTypeId { get; set; }

        public int Num { get; set; }

        public string Number { get; set; }

        public string OriginalBatchNo { get; set; }

        public double ReceiveNum { get; set; }

        public double StockNum { get; set; }

        public string SubNumber { get; set; }

        public string SupplierBatchNumber { get; set; }

        public string SupplierId { get; set; }

        public int? WaterCode { get; set; }
    }
}
