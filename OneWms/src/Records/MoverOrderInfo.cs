using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class MoverOrderInfo
    {
        public string create_time { get; set; }

        public string final_grade { get; set; }

        public string key { get; set; }

        public string materialCode { get; set; }

        public string moveorder { get; set; }

        public string nccCode { get; set; }

        public string palletCount { get; set; }

        public string remark { get; set; }

        public string serialCount { get; set; }

        public int status { get; set; }
    }
}
