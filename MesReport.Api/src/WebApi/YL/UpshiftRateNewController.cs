/*
 * Serves yield statistics. It runs the same Upshift query as the older endpoint from a typed
 * model, reshapes each row into a name, count and grade triple, and wraps the list in the base
 * controller's success envelope.
 */
using Apewer;
using Apewer.AspNetBridge;
using System;
using System.Collections.Generic;
using System.Web;
using Warehouse.DAL.YL;
using Warehouse.WebApi;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi.YL
{
    /// <summary>
    /// 良率统计
    /// </summary>
    public class UpshiftRateNewController : BaseController
    {
        private UpshiftRateDal DT = new UpshiftRateDal();

        [Route("api/UpshiftRateNew/UpshiftRateNew"), HttpPost]
        public IHttpActionResult UpshiftRate(UpshiftRateModel model)
        {
            try
            {
                var list = DT.Upshift(model.WorkOrder, model.TestTimeBegin, model.TestTimeEnd);
                List<object> ret = new List<object>();
                // Each null name, num or grade becomes "-", so every GradeCount has three values.
                list.ForEach((dynamic x) => { ret.Add(new GradeCount<object, object, object>(x.name ?? "-", x.num ?? "-", x.grade ?? "-")); });
                return Success(new DataContent<List<object>>(ret));
            }
            catch (Exception ex)
            {
                // Any exception from the query or the mapping goes back through Failure, not as a
                // thrown error.
                return Failure(ex);
            }
        }
    }
}
