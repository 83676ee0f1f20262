/*
 * Reads locationname and name from a dynamic POST body, passes them to InventoryDal.Inventory and
 * returns the resulting list as JSON.
 */
using System;
using System.Collections.Generic;
using Warehouse.DAL.Report;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Warehouse.WebApi
{
    using Apewer.AspNetBridge;
    public class InventoryController:Apewer.AspNetBridge.ApiController
    {
        /// <summary>
        /// Each controller instance creates its own data-access object.
        /// </summary>
        InventoryDal DT = new InventoryDal();

        [Apewer.AspNetBridge.HttpPostAttribute]
        [Apewer.AspNetBridge.RouteAttribute("api/InventoryReport/InventoryReports")]
        public Apewer.AspNetBridge.IHttpActionResult QueryInfo(dynamic para)
        {
            string locationname = para.locationname;
            string name = para.name;

            List<Object> dc = DT.Inventory(locationname, name);
            return this.Json(dc);
        }
    }
}
