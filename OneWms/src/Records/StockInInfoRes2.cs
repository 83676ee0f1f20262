/*
 * Plain data holder with no mapping attributes. StockOutQty is the only numeric field, a double,
 * while StockinQty and every time, unit and rate field are strings. It carries both StockInTime
 * and StockInTimeStr as text, and both Supplier and AgentSupplier with their codes.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class StockInInfoRes2
    {
        public string AgentSupplier { get; set; }

        public string AgentSupplierCode { get; set; }

        public string Supplier { get; set; }

        public string SupplierCode { get; set; }

        public string EntryKey { get; set; }

        public string BatchNo { get; set; }

        public string MaterialTypeName { get; set; }

        public string MaterialCode { get; set; }

        public string MaterialName { get; set; }

        public string StockinQty { get; set; }

        public string Unit { get; set; }

        public string SupplierBatchNumber { get; set; }

        public string StockLocName { get; set; }

        public string StockName { get; set; }

        public double StockOutQty { get; set; }

        public string ProductionTime { get; set; }

        public string QualityKeepUnit { get; set; }

        public string QualityKeepNumber { get; set; }

        public string StockInTimeStr { get; set; }

        public string castunitid { get; set; }

        public string cunitid { get; set; }

        /// <summary>
        /// vchangerate is text, so a rate must be parsed before it is applied to a quantity. The
        /// same names castunitid, cunitid and vchangerate appear on RproductMaterialApplyEntry.
        /// </summary>
        public string vchangerate { get; set; }

        public string castunit { get; set; }

        public string StockInTime { get; set; }

        public string stock_key { get; set; }

        public string location_key { get; set; }
    }
}
