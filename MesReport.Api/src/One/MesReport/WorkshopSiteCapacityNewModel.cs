/*
 * Types for workshop site capacity. The request model requires workshop, a work order list, line,
 * date, a time range, interval and station. timearr pairs a text label with integer start and end
 * values. DataResponse is one row per line, holding names, ids and a long count for each column
 * from M10 to FQC.
 */
using System.Collections.Generic;
using Apewer;
using One;
using System.ComponentModel.DataAnnotations;

namespace One.MesReport {
    public class WorkshopSiteCapacityNewModel {

        [Required]
        public string WorkShop { get; set; }

        [Required]
        public List<string> WorkOrder { get; set; }

        [Required]
        public string Line { get; set; }

        [Required]
        public string Date { get; set; }

        [Required]
        public string TestTimeBegin { get; set; }
        [Required]
        public string TestTimeEnd { get; set; }

        [Required]
        public string Interval { get; set; }

        [Required]
        public string Station { get; set; }
    }
    public class timearr {
        public string timestr { get; set; }
        /// <summary>
        /// startime and endtime are plain ints, and no range is enforced here.
        /// </summary>
        public int startime { get; set; }
        public int endtime { get; set; }
    }

    public class DataResponse {
        public string lineName { get; set; }
        public string line_id { get; set; }
        public string groupid { get; set; }
        public string areaName { get; set; }
        /// <summary>
        /// Counters are long, so columns that are never set read as 0.
        /// </summary>
        public long M10 { get; set; }
        public long M15 { get; set; }
        public long QEL { get; set; }
        public long N30 { get; set; }
        public long N40 { get; set; }
        public long M45 { get; set; }
        public long N50 { get; set; }
        public long N60 { get; set; }
        public long IV { get; set; }
        public long HEL { get; set; }
        public long P100 { get; set; }
        public long FQC { get; set; }

    }
}
