/*
 * Plain property bags for tracking data. ComponentTrackingModel holds one row: an int id, with
 * every other value, the dates included, kept as unparsed strings. OrderTrackingModel carries a
 * work order, a sales value and a begin/end time window.
 */
using System.Data.OleDb;

namespace Warehouse.WebApi.Model
{
    public class ComponentTrackingModel
    {
        //出入库数据
        public int id { get; set; }
        public string workorder { get; set; }
        public string sale_order { get; set; }
        /// <summary>
        /// TotalNum is text, so it is neither summed nor range-checked here.
        /// </summary>
        public string TotalNum { get; set; }
        public string Gear { get; set; }
        public string family_code { get; set; }
        public string source_desc { get; set; }
        public string pallet { get; set; }
        public string final_grade { get; set; }

        public string inboundDate { get; set; }
        public string outboundDate { get; set; }
    }

    /* 单个工令对象 */
    public class OrderTrackingModel
    {
        public string workorder { get; set; }    //工令
        public string Sales { get; set; }
        public string TestTimeBegin { get; set; }  //抛光时间开始
        public string TestTimeEnd { get; set; }    //抛光时间结束
    }
}
