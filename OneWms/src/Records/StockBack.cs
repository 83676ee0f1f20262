/*
 * Plain data holder with no Table or Column attributes. Ten of its names match columns of
 * StockReturn, while Plist, a list of PBatchInfo, and profile have no counterpart there.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class StockBack
    {
        public string applicant { get; set; }

        public string NworkOrder { get; set; }

        public string OutReturnDepartment { get; set; }

        public List<PBatchInfo> Plist { get; set; }

        public string productCode { get; set; }

        public string profile { get; set; }

        public string Remark { get; set; }

        public string StockReturnDepartment { get; set; }

        public string StockReturnNo { get; set; }

        public string workOrder { get; set; }

        public string Workshop { get; set; }

        public string WorkshopName { get; set; }
    }
}
