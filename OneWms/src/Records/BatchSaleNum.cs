/*
 * Carries batch stock with supplier, agent supplier, unit and stock identifiers, as a plain shape
 * with no table mapping. vchangerate is the rate text that ChangeRateExtensions.Compute parses,
 * such as "1.6/1".
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class BatchSaleNum
    {
        public string AgentSupplierCode { get; set; }

        public string AgentSupplierId { get; set; }

        public string AgentSupplierName { get; set; }

        public string castunit { get; set; }

        public string castunitid { get; set; }

        public string cunit { get; set; }

        public string cunitid { get; set; }

        public string stockCode { get; set; }

        public string StockId { get; set; }

        public string SupplierCode { get; set; }

        public string SupplierId { get; set; }

        public string SupplierName { get; set; }

        public double Number { get; set; }

        public double StockNum { get; set; }

        /// <summary>
        /// usedNum is a string while Number and StockNum are doubles, so it must be parsed before
        /// any arithmetic.
        /// </summary>
        public string usedNum { get; set; }

        public string MaterialCode { get; set; }

        public string vchangerate { get; set; }
    }
}
