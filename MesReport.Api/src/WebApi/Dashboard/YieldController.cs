/*
 * Declares a dashboard controller with no actions and two sealed row classes. LPELHist and
 * LPDefect share serial_nbr, date_reg, line_id and workorder. LPELHist adds a visit date and
 * area_code. LPDefect adds process_code, defect type and group descriptions, and create_date.
 */
using One.MesReport;
using System;
using Apewer;
using Apewer.AspNetBridge;
using One.MesReport.Statistics;
using One;
using One.MesMain;

namespace Warehouse.WebApi.Dashboard
{
    /// <summary>
    /// Has no members of its own, so only what BaseController provides is reachable through it.
    /// </summary>
    public class YieldController : BaseController
    {
    }




    /// <summary>
    /// Plain settable properties with no logic. wks_visit_date is a DateTime, while date_reg is
    /// kept as a string.
    /// </summary>
    public sealed class LPELHist
    {
        public string serial_nbr { get; set; }

        public DateTime wks_visit_date { get; set; }

        public string date_reg { get; set; }

        public string area_code { get; set; }

        public string line_id { get; set; }

        public string workorder { get; set; }
    }


    /// <summary>
    /// Like LPELHist, it stores date_reg as a string next to a DateTime, here create_date.
    /// </summary>
    public sealed class LPDefect
    {
        public string serial_nbr { get; set; }

        public string process_code { get; set; }

        public string defect_type_desc { get; set; }

        public string defect_group_desc { get; set; }

        public DateTime create_date { get; set; }

        public string date_reg { get; set; }

        public string line_id { get; set; }

        public string workorder { get; set; }
    }
}
