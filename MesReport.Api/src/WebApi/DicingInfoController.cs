/*
 * Provides two GET endpoints for dicing-machine report data. They pass query-string filters
 * straight to DicingInfoDal and return its rows as JSON.
 */
using Apewer.AspNetBridge;
using System.Collections.Generic;
using Warehouse.DAL.Report;

namespace Warehouse.WebApi
{
    public class DicingInfoController : ApiController
    {
        private DicingInfoDal dal = new DicingInfoDal();
        /// <summary>
        /// 查导入数据
        /// </summary>
        /// <returns></returns>
        [Route("api/dicingInfo/queryHS"), HttpGet]
        public IHttpActionResult DicingInfoQueryHS(string begin, string end)
        {
            // begin and end reach the DAL unchanged, with no parsing or validation here.
            List<DicingInfoInput> result = dal.QueryDicingInfoHS(begin, end);
            return Json(result);
        }
        /// <summary>
        /// 划片机报表数据
        /// </summary>
        /// <returns></returns>
        [Route("api/dicingInfo/queryHS2"), HttpGet]
        public IHttpActionResult DicingInfoQueryHS2(string Begin, string End, string WorkTime, string DianChi)
        {
            List<DicingInfoInput> result = dal.QueryDicingInfoHS2(Begin, End, WorkTime, DianChi);
            // Both queries receive the same four filters, so the two lists cover the same window.
            List<DefectFragmentImport> result2 = dal.QueryDicingInfoHS3(Begin, End, WorkTime, DianChi);
            // The anonymous wrapper gives the client one JSON body, with the lists under result1
            // and result2.
            var result3 = new
            {
                result1 = result,
                result2 = result2
            };
            return Json(result3);
        }
    }
}
