/*
 * Row of outbound report data. id and power_grade are ints and stay 0 when unset; the rest, dates
 * included, are strings.
 */
using System.Data.OleDb;

namespace Warehouse.WebApi.Model
{
    public class OutReportModel
   {
        //出入库数据
        public string palletnbr { get; set; }
        public int id { get; set; }
        public string pallet_nbr { get; set; }
        /// <summary>
        /// Unlike the string grade fields beside it, power_grade is numeric, so a non-integer grade
        /// cannot be stored here.
        /// </summary>
        public int power_grade { get; set; }
        public string current_grade { get; set; }
        public string final_grade { get; set; }
        public string in_wks_id { get; set; }
        public string pallet_status { get; set; }
        public string inboundDate { get; set; }
        public string outboundDate { get; set; }
        public string outboundID { get; set; }
        public string outboundReason { get; set; }
        public string wks_id { get; set; }
    }

}
