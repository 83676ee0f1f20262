/*
 * Plain data shape for one source option: an id, value and description, plus its group's name and
 * description.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesMain
{

    public class df_source
    {
        public string source_desc { get; set; }

        public string source_group_desc { get; set; }

        public string source_group_name { get; set; }

        public int source_id { get; set; }

        public string source_value { get; set; }
    }

}
