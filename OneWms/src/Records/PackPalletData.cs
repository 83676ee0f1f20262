/*
 * Holds one pallet row for listing: status and apply status as text, warehouse and location names,
 * stock-in confirmation time, and codes for stock-in and out type. It has no logic.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class PackPalletData
    {
        public string applyStatus { get; set; }

        public string status { get; set; }

        public string pallet_nbr { get; set; }

        public string warehouse_name { get; set; }

        public string location_name { get; set; }

        /// <summary>
        /// Creation time is kept as a number, while confirm_stockin_time is plain text.
        /// </summary>
        public long _created { get; set; }

        public string confirm_stockin_time { get; set; }

        public string nccStorageInCode { get; set; }

        public string nccOutType { get; set; }

        public string applyType { get; set; }
    }
}
