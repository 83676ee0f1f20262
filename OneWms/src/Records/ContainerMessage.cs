using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class ContainerMessage
    {
        public string creator_key { get; set; }

        public string creator_name { get; set; }

        public string container { get; set; }

        public string sender_name { get; set; }

        public long created { get; set; }

        public string auto_plate { get; set; }

        public string driver_name { get; set; }

        public string driver_phone { get; set; }

        public string _profile { get; set; }
    }
}
