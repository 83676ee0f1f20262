/*
 * Serves a POST endpoint that reads five text filters from the dynamic request body, passes them
 * in a fixed order to DT.GETMoveRecords, and returns the resulting list as JSON, or a Failure
 * response built from any exception thrown inside the try block.
 */
using System;
using System.Collections.Generic;
using Apewer;
using Apewer.Web;
using Apewer.AspNetBridge;
using Warehouse.DAL.Report;

namespace Warehouse.WebApi.Warehouse
{
    public partial class StockOutController : BaseController
    {
        #region 移库单
        /// <summary>
        /// 移库单
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Apewer.AspNetBridge.Route("api/StockOut/MoveRecords")]
        public IHttpActionResult MoveRecords(dynamic model)
        {
            // These reads run before the try block, so an error while reading a field is not
            // turned into a Failure response.
            string order = GetText(model.order);
            string source_desc = GetText(model.source_desc);
            string start = GetText(model.start);
            string end = GetText(model.end);
            string palletno = GetText(model.palletno);
            try
            {
                List<object> result = DT.GETMoveRecords(order, source_desc, start, end, palletno);
                return Json(result);
            }
            catch (Exception e)
            {
                return Failure(e);
            }


        }
        #endregion
    }
}
