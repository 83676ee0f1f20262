/*
 * Pallet-level row. Every field is a string, including pallet_qty and the date-like values, so
 * counts and dates need parsing before arithmetic or comparison.
 */
using System.Data.OleDb;

namespace Warehouse.WebApi.Model
{
    public class WarehouseInOrderModel
    {
        public string palletno { get; set; }  //托盘号
        public string family_code { get; set; }
        public string power_grade { get; set; }  //功率
        /// <summary>
        /// Because pallet_qty is text, an empty or non-numeric quantity is accepted here unchanged.
        /// </summary>
        public string pallet_qty { get; set; }
        public string current_grade { get; set; }  //电流档位
        public string Module_Color { get; set; }
        public string workorder { get; set; }      //工令
        public string sale_order { get; set; }
        public string source_desc { get; set; }
        public string final_grade { get; set; }
        public string pack_date { get; set; }    // 进库日期
        public string createtime { get; set; }
        public string locationname { get; set; }
        public string inboundDate { get; set; }
        public string outboundDate { get; set; }
    }
}
