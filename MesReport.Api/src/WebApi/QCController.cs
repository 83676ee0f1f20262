/*
 * Exposes QC query endpoints under api/QC, each delegating to one QC data object. QueryQCInfo
 * forwards the raw dynamic request body to the data layer and returns its result as JSON.
 * QueryStatus returns the status rows unchanged. QueryStatusNew reshapes the same rows into
 * key1/key2 option pairs, headed by an all entry with an empty key.
 */
using Apewer;
using Apewer.AspNetBridge;
using System.Collections.Generic;
using System.Web;
using Warehouse.DAL.QC;
using One.MesReport;

namespace Warehouse.WebApi
{
    /// <summary>
    /// Qc
    /// </summary>
    [RoutePrefix("api/QC")]
    public class QCController : BaseController
    {
        private QC qc = new QC();
        private static DbUtility dbhelp = new DbUtility(Dao.MesMain());

        [Route("QueryQCInfo")]
        [HttpPost]
        public IHttpActionResult QueryQCInfo(dynamic para)
        {
            var result = qc.QueryQCInfo(para);
            return Json(result);
        }

        /// <summary>
        /// 查询QC状态
        /// </summary>
        /// <returns></returns>
        [Route("QueryStatus")]
        [HttpPost]
        public IHttpActionResult QueryStatus()
        {
            var lst = qc.QueryStatus();
            return Json(lst);
        }

        [HttpPost]
        [Route("QueryStatusNew")]
        public IHttpActionResult QueryStatusNew()
        {
            var lst = qc.QueryStatus();
            List<object> keyList = new List<object>();
            // The 全部 (all) entry is added first, so it precedes every status, and its key2 is
            // empty rather than a visit_type.
            keyList.Add(new
            {
                key1 = "全部",
                key2 = ""
            });
            // Rows are read through dynamic, so each must expose visit_type_desc and visit_type at
            // runtime or the binder throws; key1 takes the label and key2 the code.
            lst.ForEach(x =>
            {
                keyList.Add(new
                {
                    key1 = ((dynamic)x).visit_type_desc,
                    key2 = ((dynamic)x).visit_type
                });
            });
            // The list goes out as a keyList property of the object given to Success, unlike
            // QueryStatus, which passes its rows straight to Json.
            return Success(new { keyList });
        }
    }
}
