/*
 * InStockModel is a per-shift summary row with all values as strings. InStockDetailModel inherits
 * every field and adds a minimum and a maximum power, also strings, so min not exceeding max is
 * not enforced.
 */
namespace Warehouse.WebApi.Model
{
    public class InStockModel
    {
        public string workorder { get; set; }   //工令
        public string sale_order { get; set; }  //销售订单号
        public string area_code { get; set; }   //厂区
        public string shift_type { get; set; }  //白班，夜班
        public string pack_nbr { get; set; }    //该班次生产组件总数
        public string inboundDate { get; set; }
        public string outboundDate { get; set; }
    }

    public class InStockDetailModel : InStockModel
    {
        public string minPower { get; set; }
        public string maxPower { get; set; }
    }
}
