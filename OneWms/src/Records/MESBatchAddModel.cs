/*
 * Describes one batch to add from MES: material and type codes, batch and sub-batch numbers,
 * supplier and second supplier, supplier batch, stock name, work order, unit and quantity.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class MESBatchAddModel
    {
        public string BatchNumber { get; set; }

        /// <summary>
        /// IsOk is a string, not a bool.
        /// </summary>
        public string IsOk { get; set; }

        public string MaterialCode { get; set; }

        public string MaterialTypeCode { get; set; }

        /// <summary>
        /// Number and SerialRequirement are doubles, so fractional values pass through.
        /// </summary>
        public double Number { get; set; }

        public string SecondSupplierCode { get; set; }

        public string SecondSupplierName { get; set; }

        public double SerialRequirement { get; set; }

        public string stockName { get; set; }

        public string SubBatchNumber { get; set; }

        public string SupplierBatchNo { get; set; }

        public string SupplierCode { get; set; }

        public string SupplierName { get; set; }

        public string Uom { get; set; }

        public string WorkOrder { get; set; }
    }
}
