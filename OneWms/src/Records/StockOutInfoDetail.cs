/*
 * Plain data holder with no mapping attributes that puts the in side (InBillNo, InBatchNo, InTime,
 * StockInQty) and the out side (OutBillNo, OutTime, StockOutQty) in one object. StockOutQty is a
 * double and Status an int, while StockInQty stays text, so comparing the two quantities needs
 * parsing first.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class StockOutInfoDetail
    {
        public string Area { get; set; }

        public string Creator { get; set; }

        public string Supplier { get; set; }

        public string Key { get; set; }

        public string OutBillNo { get; set; }

        public string OutTime { get; set; }

        public string InBatchNo { get; set; }

        public string InBillNo { get; set; }

        public string InTime { get; set; }

        public string MaterialCode { get; set; }

        public string MaterialName { get; set; }

        public string MaterialTypeName { get; set; }

        public string Specification { get; set; }

        public string Unit { get; set; }

        public string StockInQty { get; set; }

        public double StockOutQty { get; set; }

        public string StockName { get; set; }

        public string StockLocName { get; set; }

        public int Status { get; set; }

        public string LineArea { get; set; }

        public string WorkOrder { get; set; }
    }
}
