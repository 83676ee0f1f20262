/*
 * Carries part-type values as a plain class with no mapping attributes; every field is a string
 * except Sort.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesLevel4
{

    public class df_part_type
    {
        public string descriptions { get; set; }

        public string erp_code { get; set; }

        public string managerType { get; set; }

        public string part_type { get; set; }

        public string part_type_uom { get; set; }

        /// <summary>
        /// Nullable, so an unset Sort stays null instead of 0.
        /// </summary>
        public int? Sort { get; set; }
    }

}
