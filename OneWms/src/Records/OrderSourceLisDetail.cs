/*
 * Describes one detail line of an order-source list: batch and sub-batch, material code, type and
 * description, supplier batch, main and assistant units, stock and location.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class OrderSourceLisDetail
    {
        public string Key { get; set; }

        public string BatchNumber { get; set; }

        public string SubBatchNumber { get; set; }

        public string MaterialCode { get; set; }

        public string SupplierBatchNumber { get; set; }

        public string MaterialCodeDesc { get; set; }

        public string MaterialType { get; set; }

        public string UnitName { get; set; }

        public string AstUnitName { get; set; }

        /// <summary>
        /// ChangeRate, VChangeRate and Qty are all text here, so none is numeric without parsing.
        /// </summary>
        public string ChangeRate { get; set; }

        public string Qty { get; set; }

        public string StockName { get; set; }

        public string LocationName { get; set; }

        public string VChangeRate { get; set; }
    }
}
