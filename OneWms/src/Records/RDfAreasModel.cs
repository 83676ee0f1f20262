/*
 * Holds an area code and its descriptions string.
 */
using System;

namespace One.Wms
{
    /// <summary>车间（MES df_areas）。</summary>
    public class RDfAreasModel
    {
        public string area_code { get; set; }

        public string descriptions { get; set; }
    }
}
