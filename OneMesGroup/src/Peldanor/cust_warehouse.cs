/*
 * Plain data shape pairing a string id with a name.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Peldanor
{

    public class cust_warehouse
    {
        public string id { get; set; }

        public string name { get; set; }
    }

}
