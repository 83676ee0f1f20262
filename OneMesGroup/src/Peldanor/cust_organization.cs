/*
 * Plain data shape pairing a code string with a long id.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Peldanor
{

    public class cust_organization
    {
        public string code { get; set; }

        public long id { get; set; }
    }

}
