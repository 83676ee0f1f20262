/*
 * Plain data holder with no mapping attributes. It holds a bill number and Id, a list of
 * StockoutCrossFactoryEntry lines, and name strings paired with Id strings for Operator,
 * OutFactory, OutOperator, ReceiveFactory and ReceiveOperator.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class StockoutCrossFactoryBillModel
    {
        public string BillNo { get; set; }

        /// <summary>
        /// EntryList stays null until assigned, so code that loops over it must handle a bill whose
        /// list was never set.
        /// </summary>
        public List<StockoutCrossFactoryEntry> EntryList { get; set; }

        public string FactoryTypeCode { get; set; }

        public string FactoryTypeName { get; set; }

        public string Id { get; set; }

        public string MaterialSaleKey { get; set; }

        public string Operator { get; set; }

        public string OperatorId { get; set; }

        public string OutFactory { get; set; }

        public string OutFactoryId { get; set; }

        public string OutOperator { get; set; }

        public string OutOperatorId { get; set; }

        public string ReceiveFactory { get; set; }

        public string ReceiveFactoryId { get; set; }

        public string ReceiveOperator { get; set; }

        public string ReceiveOperatorId { get; set; }
    }
}
