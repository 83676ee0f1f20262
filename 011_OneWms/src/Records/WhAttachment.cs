using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class WhAttachment
    {
        public string FileName { get; set; }

        public string HeadKey { get; set; }

        public string HeadType { get; set; }

        public string UrlPath { get; set; }

        public string UserKey { get; set; }
    }
}
