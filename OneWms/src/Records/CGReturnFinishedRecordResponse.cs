/*
 * Carries one finished return record: bill and return numbers, material, supplier, quantity,
 * operator, dates as text, an integer status and NccReturnNO.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class CGReturnFinishedRecordResponse
    {
        public string billNo { get; set; }

        public string returnNo { get; set; }

        public string materialCode { get; set; }

        public string materialDesc { get; set; }

        public string supplier { get; set; }

        public double qty { get; set; }

        public string createTime { get; set; }

        public string opUser { get; set; }

        public string billDate { get; set; }

        /// <summary>
        /// The status codes are not defined in this class.
        /// </summary>
        public int status { get; set; }

        public string NccReturnNO { get; set; }
    }
}
