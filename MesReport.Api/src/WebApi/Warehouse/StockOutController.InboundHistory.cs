/*
 * Exposes a POST endpoint that reads five text filters from a dynamic request body, passes them to
 * the report data layer, and returns the rows as JSON.
 */
using System;
using System.Collections.Generic;
using Apewer.AspNetBridge;
using One;
using One.MesReport;
using Warehouse.DAL;
using Warehouse.DAL.Report;
using Apewer;

namespace Warehouse.WebApi.Warehouse
{/// <summary>
 /// 出仓报表接口
 /// </summary>
    public partial class StockOutController : BaseController
    {
        /// <summary>
        /// Created with each controller instance and used by this action for its query.
        /// </summary>
        OutReportDAL DT = new OutReportDAL();
        /// <summary>
        /// 出入库历史记录接口
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("api/StockOut/GetInboundHistory")]
        public IHttpActionResult GetInboundHistory(dynamic model)
        {
            // These reads sit outside the try, so only errors from the query below become a
            // Failure result.
            string order = GetText(model.order);
            string source_desc = GetText(model.source_desc);
            string start = GetText(model.start);
            string end = GetText(model.end);
            string palletno = GetText(model.palletno);
            try
            {
                // The arguments are positional, so their order must match the data-layer method's
                // parameters.
                List<Object> json = DT.GetInboundHistory(order, source_desc, start, end, palletno);
                return Json(json);
            }
            catch (Exception e)
            {
                // Any exception from the query is returned through Failure instead of propagating.
                return Failure(e, null);
            }
        }
    }
}
