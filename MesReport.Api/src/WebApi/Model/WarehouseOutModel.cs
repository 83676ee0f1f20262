/*
 * Per-component row with location, identifiers, grades, test readings and dates, all held as
 * unvalidated strings.
 */
using System.Data.OleDb;

namespace Warehouse.WebApi.Model
{
    public class WarehouseOutModel
    {
        public string locationname { get; set; }
        //出入库数据
        public string serial_nbr { get; set; }  //组件
        public string product_code { get; set; }  //工单
        public string family_code { get; set; }
        public string palletno { get; set; }  //托盘号
        public string current_grade { get; set; }  //档位
        public string Module_Color { get; set; }
        /// <summary>
        /// The readings from voc through ff are text. Any numeric use needs parsing first, and this
        /// class does not reject a malformed value.
        /// </summary>
        public string voc { get; set; }
        public string isc { get; set; }
        public string pmax { get; set; }
        public string vpm { get; set; }
        public string ipm { get; set; }
        public string ff { get; set; }
        public string wks_visit_date { get; set; }
        public string inboundDate { get; set; }
        public string outboundDate { get; set; }
    }
    
  
}
