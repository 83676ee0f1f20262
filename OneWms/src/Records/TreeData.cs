using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class TreeData
    {
        public List<TreeData> Children { get; set; }

        public string Code { get; set; }

        public string Title { get; set; }

        public string Key { get; set; }
    }
}
