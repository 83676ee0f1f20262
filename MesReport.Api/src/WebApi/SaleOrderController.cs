/*
 * Offers two GET endpoints that read sales order data through a DataService created and disposed
 * per request, and return it wrapped by Success.
 */
using Apewer.AspNetBridge;
using One;
using One.MesReport;
using One.MesReport.Statistics;

namespace Warehouse.WebApi
{
    public class SaleOrderController : BaseController
    {
        /// <summary>
        /// 查询车间订单已办工作量
        /// </summary>
        [HttpGet]
        [Route("api/board/saleOrderInfo")]
        public IHttpActionResult WorkingSaleOrderInfo(string saleOrder)
        {
            // Rejects a null or empty order number before any service is created; a value made
            // only of spaces still passes.
            if (string.IsNullOrEmpty(saleOrder))
                return Failure("请传入订单号参数");

            using (var db = new DataService())
            {
                return Success(db.OrderWorking(saleOrder));
            }
        }

        /// <summary>
        /// 查询订单本周
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("api/board/saleOrderWeekData")]
        public IHttpActionResult saleOrderWeekData()
        {
            using (var db = new DataService())
            {
                // Takes no parameters; GetWeekSaleOrder chooses the week it covers.
                var result = db.GetWeekSaleOrder();
                return Success(result);
            }
        }
    }
}
