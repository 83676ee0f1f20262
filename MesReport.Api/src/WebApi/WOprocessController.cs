/*
 * Accepts a POST at api/WOprocess/QueryInfo and returns the WOprocess lookup for one work order as
 * JSON.
 */
using Apewer.AspNetBridge;
using System;
using System.Web;
using Warehouse.DAL.WOprocess;

namespace Warehouse.WebApi
{
    [RoutePrefix("api/WOprocess")]//对controller 指定共用 路由
    public class WOprocessController:ApiController
    {
        WOprocess wop = new WOprocess();

        [Route("QueryInfo"), HttpPost]
        public IHttpActionResult QueryInfo(dynamic para)
        {
            // The wo field is converted to text before the lookup.
            return Json(wop.QueryInfo(Convert.ToString(para.wo)));
        }
    }
}
