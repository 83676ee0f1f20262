/*
 * Carries a detail line of batch, plant area, supplier, item, description, quantity, supplier
 * batch, stock and location as a plain object without Table or Column attributes. num is a string,
 * so any quantity math needs parsing.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class RecordDetailResponse
    {
        public string BatchNo { get; set; }

        public string PlantArea { get; set; }

        public string supName { get; set; }

        public string Id { get; set; }

        public string Name { get; set; }

        public string ItemNo { get; set; }

        public string Description { get; set; }

        public string num { get; set; }

        public string SupplierBatchNumber { get; set; }

        public string stockName { get; set; }

        public string LocationName { get; set; }
    }
}
