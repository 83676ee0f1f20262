using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class ROStockOutRes
    {
        public string area { get; set; }

        public string area_name { get; set; }

        public string department_code { get; set; }

        public string department_name { get; set; }

        public string pick_user { get; set; }

        public string pick_user_nick { get; set; }
    }
}
