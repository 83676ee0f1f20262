/*
 * Carries an id, a work time and an in/out date pair, all as unvalidated strings.
 */
using System.Data.OleDb;

namespace Warehouse.WebApi.Model
{
    public class IvTestSummaryModel
    {
        public string wks_id { get; set; }         //ID
        public string WorkTime { get; set; }
        public string inboundDate { get; set; }
        public string outboundDate { get; set; }
    }

}
