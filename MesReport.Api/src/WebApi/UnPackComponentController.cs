/*
 * Reads saleorder, workorder and workshop from a dynamic POST body, queries
 * UnPackComponentDal.UnPackComponent and returns the resulting list as JSON.
 */
using System;
using System.Collections.Generic;
using Warehouse.DAL.Report;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Warehouse.WebApi
{
    public class UnPackComponentController:Apewer.AspNetBridge.ApiController
    {
        UnPackComponentDal DT = new UnPackComponentDal();

        [Apewer.AspNetBridge.HttpPostAttribute]
        [Apewer.AspNetBridge.RouteAttribute("api/UnPackComponent/UnPackComponent")]
        public Apewer.AspNetBridge.IHttpActionResult Repair(dynamic para)
        {
            string saleorder = para.saleorder;
            string workorder = para.workorder;
            string workshop = para.workshop;
            // The arguments are passed as workshop, work order, sale order, which is the reverse
            // of the order in which they are read.
            List<Object> dc = DT.UnPackComponent(workshop, workorder, saleorder);
            return this.Json(dc);
        }
    }
}
