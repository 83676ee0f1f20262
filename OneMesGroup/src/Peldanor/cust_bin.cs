/*
 * Plain data shape for a bin: its code, binname and warehouse, all strings.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Peldanor
{

    public class cust_bin
    {
        public string bin { get; set; }

        public string binname { get; set; }

        public string warehouse { get; set; }
    }

}
