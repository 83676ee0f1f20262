/*
 * Serves a POST by passing the request's begin time to a data-query object and returning the
 * resulting rows as JSON.
 */
using Apewer;
using Apewer.AspNetBridge;
using System;
using System.Collections.Generic;
using Warehouse.DAL.YL;
using Warehouse.WebApi.Model;


namespace Warehouse.WebApi.NewFrame
{
     public class KPIController:BaseController
    {
        DataQueryDal DT = new DataQueryDal();
        [Route("api/KPIDataQueryNew/KPIDataQuery"), HttpPost]
        public IHttpActionResult Dataquery(KPIModel model)
        {
            try
            {
                // Other model fields are ignored; a null model throws here and the catch returns a
                // failure.
                List<object> results = DT.Query3(model.TestTimeBegin);
                return Json(results);
            }
            catch (Exception e)
            {
                return Failure(e);
            }
        }
    }
}
