/*
 * Plain data shape for a product family: family_code with its alias, descriptions and creation
 * time.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesMain
{

    public class df_familys
    {
        public string alias_name { get; set; }

        public DateTime CreateTime { get; set; }

        public string descriptions { get; set; }

        public string family_code { get; set; }
    }

}
