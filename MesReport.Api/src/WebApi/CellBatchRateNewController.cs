/*
 * Serves a POST endpoint that loads cell batch rows for the sales, work order and workshop
 * filters, turns each column into text with "-" for missing values, and returns them wrapped in a
 * report, or a failure result if anything throws.
 */
using System.Collections.Generic;
using Apewer.AspNetBridge;
using Apewer.Web.Http;
using System;

using Newtonsoft;
using Warehouse.WebApi.Model;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;

using Warehouse.DAL.Report;

namespace Warehouse.WebApi
{
    public class CellBatchRateNewController : BaseController
    {

        /// <summary>
        /// Data-access object created with the controller and used by the handler below.
        /// </summary>
        private CellBatchRateDal DT = new CellBatchRateDal();

        [Route("api/CellBatchRateNew/CellBatchRateNew")]
        [HttpPost]
        public IHttpActionResult Repair(BatchDataOfCellModel model)
        {
            try
            {
                // The three model properties pass straight through as filters; a null model throws
                // here and ends in Failure.
                var data = DT.CellBatchRate(model.Sales, model.WorkOrder, model.WorkShop);
                List<object> areaDataList = new List<object>();
                 // Null fields become "-", so a row with a missing BF yields BF = "-" in the
                 // output, never null.
                 data.ForEach(x => areaDataList.Add(new {
                    area_descriptions = x.area_descriptions?.ToString() ?? "-",
                    wks_desc = x.wks_desc?.ToString() ?? "-",
                    orig_batch_nbr = x.orig_batch_nbr?.ToString() ?? "-",
                    supplier_code = x.supplier_code?.ToString() ?? "-",
                    Cell_type = x.Cell_type?.ToString() ?? "-",
                    SS = x.SS?.ToString() ?? "-",
                    DPGL = x.DPGL?.ToString() ?? "-",
                    nbr = x.nbr?.ToString() ?? "-",
                    FZPS = x.FZPS?.ToString() ?? "-",
                    LLBL = x.LLBL?.ToString() ?? "-",
                    CFX = x.CFX?.ToString() ?? "-",
                    DFX = x.DFX?.ToString() ?? "-",
                    BF = x.BF?.ToString() ?? "-",
                    BLL = x.BLL?.ToString() ?? "-"
                }));
                 return Success(new Web.Report<List<object>>(areaDataList), false, false);
            }
            catch (Exception e)
            {
                return Failure(e);
            }
        }

    }
}
