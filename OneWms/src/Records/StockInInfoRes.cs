/*
 * Plain data holder with no mapping attributes. Every field is a string except outqty, a double,
 * so ReceivableQty, StockinQty and SotckoutQty must be parsed before they can be compared with
 * outqty.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class StockInInfoRes
    {
        public string Supplier { get; set; }

        public string SupplierCode { get; set; }

        public string BillNo { get; set; }

        public string BatchNo { get; set; }

        public string MaterialCode { get; set; }

        public string MaterialName { get; set; }

        public string MaterialTypeName { get; set; }

        public string Specification { get; set; }

        public string StockName { get; set; }

        public string StockLocName { get; set; }

        public string ReceivableQty { get; set; }

        public string StockinQty { get; set; }

        public string Unit { get; set; }

        /// <summary>
        /// SotckoutQty is text, so ordered as strings "9" sorts after "10".
        /// </summary>
        public string SotckoutQty { get; set; }

        public string StockInTime { get; set; }

        public string _key { get; set; }

        public double outqty { get; set; }
    }
}
