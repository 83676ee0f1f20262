/*
 * Describes a pallet's container record: container and order numbers, location and stock each as
 * code plus description, operator, return type, status and work number.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class PalletContainInfo
    {
        public string ContainerNo { get; set; }

        /// <summary>
        /// HandleTime is a long kept beside the HandleTimeStr text; nothing here keeps the two in
        /// step.
        /// </summary>
        public long HandleTime { get; set; }

        public string HandleTimeStr { get; set; }

        public string Location { get; set; }

        public string LocationDesc { get; set; }

        public string Operator { get; set; }

        public string OperatorDesc { get; set; }

        public string OrderNo { get; set; }

        public string PalletNbr { get; set; }

        public string ReturnType { get; set; }

        public int Status { get; set; }

        public string Stock { get; set; }

        public string StockDesc { get; set; }

        public string WorkNo { get; set; }
    }
}
