/*
 * Carries one material line with a main quantity and unit (CheckNumber, cunit, cunitid) and a cast
 * quantity and unit (CastCheckNumber, castunit, castunitid), vchangerate as text, a batch number,
 * and supplier and agent supplier details.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class MetailSaleDetail
    {
        public double CastCheckNumber { get; set; }

        public string castunit { get; set; }

        public string castunitid { get; set; }

        public double CheckNumber { get; set; }

        public string cunit { get; set; }

        public string cunitid { get; set; }

        public string materialCode { get; set; }

        /// <summary>
        /// number is an int, while the two check quantities are doubles.
        /// </summary>
        public int number { get; set; }

        public string vchangerate { get; set; }

        public string BatchNo { get; set; }

        public string SupplierId { get; set; }

        public string SupplierName { get; set; }

        public string SupplierCode { get; set; }

        /// <summary>
        /// The agent supplier fields repeat the supplier triple of id, name and code.
        /// </summary>
        public string AgentSupplierId { get; set; }

        public string agentSupplierName { get; set; }

        public string agentSupplierCode { get; set; }
    }
}
