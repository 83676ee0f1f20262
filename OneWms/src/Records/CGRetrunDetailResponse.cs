/*
 * Carries one return detail line for display: planned and finished quantities as doubles, material
 * and supplier texts, and a CanSelect flag.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class CGRetrunDetailResponse
    {
        public bool CanSelect { get; set; }

        public double FinishedNum { get; set; }

        public double PlanNum { get; set; }

        public string Seq { get; set; }

        public string Id { get; set; }

        public string DocumentNo { get; set; }

        public string OnlyNumber { get; set; }

        public string MaterialCode { get; set; }

        public string MaterialDesc { get; set; }

        public string MaterialSpec { get; set; }

        public string MaterialModel { get; set; }

        public string Supplier { get; set; }

        /// <summary>
        /// PlanTime is text, not a DateTime, so comparisons need parsing first.
        /// </summary>
        public string PlanTime { get; set; }

        public string SupplierCode { get; set; }
    }
}
