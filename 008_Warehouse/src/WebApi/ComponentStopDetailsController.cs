using Warehouse.Common.VirtualDal;
using Warehouse.CoreLib.UnitOfWork;
using Warehouse.DAL.Report;
using Warehouse.DAL.Report.ComponentStopDetailsDal;
using Warehouse.Entity;
using Warehouse.WebApi.Encryption;
using Warehouse.WebApi.Model;
using Warehouse.WebApi.Model.SA;
using System;
using Warehouse.DAL.Report.SA;
using Warehouse.Web.Api;
using System.Collections.Generic;
using Warehouse.Common.Linq;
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
                return this.Success(result);
            }
            catch (Exception EX)
            {
                return this.Failure(EX);
            }
        }
    }
}
