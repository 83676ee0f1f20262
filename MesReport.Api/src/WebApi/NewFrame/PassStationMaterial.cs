/*
 * Answers a GET for one work order by querying material data with code M10, then M15, and
 * returning both results in one response.
 */
using Apewer.AspNetBridge;
using Warehouse.DAL.Report;

namespace Warehouse.WebApi.NewFrame
{
    /// <summary>
    /// 过站物料库
    /// </summary>
    public class PassStationMaterial: BaseController
    {

        /// <summary>
        /// 获取过站物料库 M10 M15
        /// </summary>
        [Route("api/PassStationMaterial/GetMaterial")]
        [HttpGet]
        public IHttpActionResult GetMaterial(string workorder)
        {
            MaterialBatchNumberDal materialBatch = new MaterialBatchNumberDal();
            var M10 = materialBatch.GetMaterial(workorder, "M10");
            var M15 = materialBatch.GetMaterial(workorder, "M15");
            // Property names M10 and M15 come from the local variable names.
            return Success(new { M10 , M15 }, false, false);
        }

    }
}
