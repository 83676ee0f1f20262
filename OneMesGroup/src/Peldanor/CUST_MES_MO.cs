/*
 * Plain data shape pairing an MO_ID string with a long Org.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Peldanor
{

    public class CUST_MES_MO
    {
        public string MO_ID { get; set; }

        public long Org { get; set; }
    }

}
