/*
 * Carries one raw-material detail row with batch and original batch numbers, stock, location,
 * supplier, material type, allocation and transfer numbers, and a formerly received quantity, and
 * has no logic of its own.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class MaterialDetailResponse
    {
        public string AllocationArea { get; set; }

        public string AllocationNo { get; set; }

        public string BatchNo { get; set; }

        /// <summary>
        /// The only numeric member. It is a double, so fractional quantities survive.
        /// </summary>
        public double FormerReceiveNum { get; set; }

        public string LocationId { get; set; }

        public string MaterialTypeId { get; set; }

        public string OriginalBatchNo { get; set; }

        public string StockId { get; set; }

        public string SupplierId { get; set; }

        public string TransferNo { get; set; }
    }
}
