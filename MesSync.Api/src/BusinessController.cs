/*
 * Serves sale orders to the sync tool for distribution and records what happened to them.
 * ListDistOrder reads orders with _flag 1 and status 2 or 4, optionally narrowed to the current
 * factory, and attaches each order's detail rows. FinishDistOrder and CancelDistOrder stamp one
 * order by key and set its status to 3 or 4. An order set to 4 still matches the list query, while
 * status 3 drops it from the list.
 */
using System;
using System.Linq;
using Apewer;
using Apewer.Source;
using Apewer.Web;
using One.MesGroup;
using One.MesGroup.Poly;

namespace One.MesSync
{
    [Api("Business")]
    public class BusinessController : ControllerBase
    {

        public string ListDistOrder()
        {
            var oemc = "";
            // When the OA client is required, the filter uses the part of oa_code after the first
            // underscore, e.g. "x_y" gives product_factory_oa = 'y'; oa_code must contain an
            // underscore or the [1] index throws.
            if (MeltezaOaClient.Required)
            {
                oemc = $" and product_factory_oa = '{Factory.oa_code.Split("_")[1]}'";
            }

            var cmd = @$"
        select
            a.sale_nbr, a.sale_num, a.product_num, a.product_endtime,isnull(a.nominal_power,'') as nominal_power,isnull(a.power_range,'') as power_range
            ,a._key, isnull(a.product_code,'') as product_code, a.publisher_name,a.customer,a.product_factory
        from biz_sale_order a
        --left join biz_sale_require b on a.sales_slip_key = b._key
        where a._flag = 1 {oemc}
        and a.status in (2, 4)";

            var result = Poly.Dao.Query<BizDistOrder>(cmd);
            if (result.Length > 0)
            {
                foreach (var item in result)
                {
                    // One extra query per order loads its detail rows by matching sale_order_key
                    // to the order's _key.
                    var cmd1 = "select * from biz_sale_order_detail where sale_order_key = '" + item._key + "'";
                    var res = Poly.Dao.Query<SaleOrderDetail>(cmd1);
                    item.sale_order_detail = res.ToList();
                }

            }
            return Response.Set(result);
        }

        public string FinishDistOrder()
        {
            var key = Request.Parameter("key").SafeKey();
            if (key.IsEmpty()) { return "未指定订单。"; }
            var stamp = DateTime.Now.Stamp();
            var cmd = $"update biz_sale_order set dist_stamp = {stamp}, status = 3, msg = '' where _key = '{key}'";
            return Poly.Dao.Execute(cmd).Message;
        }
        public string CancelDistOrder()
        {
            var key = Request.Parameter("key").SafeKey();
            var msg = Request.Parameter("message").Escape();
            if (key.IsEmpty()) { return "未指定订单。"; }
            var stamp = DateTime.Now.Stamp();

            // The caller's message is escaped before it is stored in msg, whereas FinishDistOrder
            // clears msg.
            var cmd = $"update biz_sale_order set dist_stamp = {stamp}, status = 4, msg = '{msg}' where _key = '{key}'";
            return Poly.Dao.Execute(cmd).Message;
        }
    }
}
