using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Open
{

    public class WhReworkAccept
    {
        public string accept_operator { get; set; }

        public string accept_time { get; set; }

        public string bill_no { get; set; }

        public string Profile { get; set; }

        public string source { get; set; }

        public int status { get; set; }

        public string workorder { get; set; }
    }

}
