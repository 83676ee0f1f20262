/*
 * Exposes two POST endpoints over one packing-deletion-history DAL instance, a record query and a
 * status list, both returned as JSON.
 */
using Apewer.AspNetBridge;
using System.Collections.Generic;
using System.Web;
using Warehouse.DAL.Packdalhistory;

namespace Warehouse.WebApi
{
    [RoutePrefix("api/PackDelHistory")]
    public class PackDelHistoryController : Apewer.AspNetBridge.ApiController
    {
        Packdalhistory PDH=new Packdalhistory();
        //表单：包装删除记录报表
        [Route("QueryInfo")]//请求路径
        [HttpPost]
        public IHttpActionResult QueryInfo(dynamic para)
        {
            // The dynamic body is forwarded whole, so the DAL decides which fields it reads.
            var list = PDH.QueryInfo(para);
            return Json(list);
        }
        [Route("QueryStatus")]//请求路径
        [HttpPost]
        public IHttpActionResult QueryStatus()
        {
            List<object> Mlist = PDH.QueryStatus();
            return Json(Mlist);
        }
    }
}
