/*
 * Exposes one POST endpoint that passes the posted queryinfopathmodel unchanged to QueryInfoPath
 * on the shared data-access object. It returns the rows as a success response and turns any
 * exception into a failure response.
 */
using Warehouse.DAL.Report;
using Warehouse.DAL.Report.ComponentStopDetailsDal;
using Warehouse.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer.AspNetBridge;

namespace Warehouse.WebApi
{
    [RoutePrefix("api/ComponentStopDetails")]
    public class ComponentStopDetailsController : BaseController
    {
        ComponentStopDetailsDal CSDD= new ComponentStopDetailsDal();


        /// <summary>
        /// queryinfopath
        /// </summary>
        /// <returns>结果</returns>
        [Route("queryinfopath"), HttpPost]
        public IHttpActionResult queryinfopath(queryinfopathmodel model)
        {
            try
            {
                List<object> result = new List<object>();
                result = CSDD.QueryInfoPath(model).ToList();
                // The list is passed directly, not wrapped in DataContent.
                return this.Success(result);
            }
            catch (Exception EX)
            {
                return this.Failure(EX);
            }
        }
    }
}
