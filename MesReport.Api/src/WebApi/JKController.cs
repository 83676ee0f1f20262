/*
 * Exposes a POST endpoint under api/SOLLAZO. It reads salesorder and lot from a dynamic request
 * body, converts each with Convert.ToString, passes them to an Order lookup, and returns the
 * result as JSON.
 */
using System;
using Apewer;

using Apewer.AspNetBridge;
using Warehouse.DAL.Order;

namespace Warehouse.WebApi
{
    [RoutePrefix("api/SOLLAZO")]
    public class JKController : ApiController
    {
        private Order od = new Order();


        /// <summary>
        /// 提供对方查询订单及批次信息接口
        /// </summary>
        /// <param name="para">salesorder：销售订单；lot：批次</param>
        [Route("QueryInfo")]
        [HttpPost]
        public IHttpActionResult QueryInfo(dynamic para)
        {
            var res = od.QueryInfo(Convert.ToString(para.salesorder), Convert.ToString(para.lot));
            return Json(res);
        }



    }
}
