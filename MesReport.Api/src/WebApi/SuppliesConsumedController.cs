/*
 * Reads sale_order, workorder and workshop from a dynamic POST body, passes them to
 * SuppliesConsumedDal.SuppliesConsumed and returns the resulting list as JSON.
 */
using System;
using System.Collections.Generic;
using Warehouse.DAL.Report;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Warehouse.WebApi
{
    public class SuppliesConsumedController:Apewer.AspNetBridge.ApiController
    {
        SuppliesConsumedDal DT = new SuppliesConsumedDal();

        [Apewer.AspNetBridge.HttpPostAttribute]
        [Apewer.AspNetBridge.RouteAttribute("api/SuppliesConsumed/SuppliesConsumed")]
        public Apewer.AspNetBridge.IHttpActionResult Repair(dynamic para)
        {
            string sale_order = para.sale_order;
            string workorder = para.workorder;
            string workshop = para.workshop;

            // The arguments are passed in the same order they are read: sale order, work order,
            // workshop.
            List<Object> dc = DT.SuppliesConsumed(sale_order, workorder,workshop);
            return this.Json(dc);
        }
    }
}
