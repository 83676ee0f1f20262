/*
 * Plain data carrier of settable string fields plus one string list, with no logic or validation
 * of its own.
 */
using System.Collections.Generic;

namespace One.MesReport.Web
{
    public class StockDataNewModel
    {
        public string start { get; set; }
        public string end { get; set; }
        /// <summary>
        /// Stays null until assigned, since no default list is created.
        /// </summary>
        public List<string> stockId { get; set; }
        public string pallet { get; set; }
        public string serial { get; set; }
        public string order { get; set; }
        public string workorder { get; set; }
    }
}
