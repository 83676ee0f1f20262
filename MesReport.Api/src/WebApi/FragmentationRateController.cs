using Apewer.AspNetBridge;
using System.Collections.Generic;
using Warehouse.DAL.Report;

namespace Warehouse.WebApi
{
    public class FragmentationRateController : ApiController
    {
        FragmentationRateDal DT = new FragmentationRateDal();
        #region 碎片率
        /// <summary>
        /// 碎片率
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        // Its route, api/FragmentationRate/FragmentationRate, is served by FragmentationRateApiController, which also takes the time range.
        [HttpPost]
        public IHttpActionResult Fragment(dynamic para)
        {
            string machine = para.machine;
            string workshop = para.workshop;
            // Only machine and workshop come from the request. The last two filters are always
            // empty strings, so this endpoint never narrows by them.
            List<dynamic> lis = DT.Fragmentation(machine, workshop, "", "");
            return Json(lis);
        }
        #endregion
    }
}
