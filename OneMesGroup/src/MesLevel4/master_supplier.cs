/*
 * Carries a supplier_code, descriptions, an active_flag and fourteen int fields named v_flag_, as
 * a plain class with no attributes or logic.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesLevel4
{

    public class master_supplier
    {
        public int active_flag { get; set; }

        public string descriptions { get; set; }

        public string supplier_code { get; set; }

        /// <summary>
        /// Every v_flag_ field is an int rather than a bool, so it can hold any integer, and each
        /// reads as 0 until assigned.
        /// </summary>
        public int v_flag_abglue { get; set; }

        public int v_flag_bks { get; set; }

        public int v_flag_cell { get; set; }

        public int v_flag_eva { get; set; }

        public int v_flag_frame { get; set; }

        public int v_flag_frameglue { get; set; }

        public int v_flag_glass { get; set; }

        public int v_flag_glue { get; set; }

        public int v_flag_huiliu { get; set; }

        public int v_flag_hulian { get; set; }

        public int v_flag_isolatingbar { get; set; }

        public int v_flag_jbox { get; set; }

        public int v_flag_jboxglue { get; set; }

        public int v_flag_solder { get; set; }
    }

}
