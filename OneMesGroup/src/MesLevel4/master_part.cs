/*
 * Carries part values as a plain class with no mapping attributes or logic.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesLevel4
{

    public class master_part
    {
        /// <summary>
        /// Stored as an int, not a bool, so any integer is allowed.
        /// </summary>
        public int active_flag { get; set; }

        public string bom_part_nbr { get; set; }

        /// <summary>
        /// CreateTime is nullable, while stamp defaults to 0.
        /// </summary>
        public DateTime? CreateTime { get; set; }

        public string descriptions { get; set; }

        public string part_type { get; set; }

        public long stamp { get; set; }
    }

}
