/*
 * Holds an authorization flag, a CreatData DateTime, and code and description pairs for a family
 * and a product, with no mapping attributes.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesMain
{

    public class New_ProductAuthorizedState
    {
        public bool Authorized_state { get; set; }

        public DateTime CreatData { get; set; }

        public string family_code { get; set; }

        public string family_desc { get; set; }

        public string product_code { get; set; }

        public string product_desc { get; set; }
    }

}
