/*
 * Carries string, int and DateTime values in settable properties, with no attributes or logic.
 */
using System;

namespace One.MesMain
{
    public class wo_mfg
    {
        public string workorder { get; set; }

        public string area_code { get; set; }

        public string wo_status { get; set; }

        public int plan_qty { get; set; }

        public int target_qty { get; set; }

        public DateTime plan_date { get; set; }

        /// <summary>
        /// Being non-nullable, finish_time reads as DateTime.MinValue until assigned.
        /// </summary>
        public DateTime finish_time { get; set; }
    }
}
