/*
 * Exposes two POST report endpoints that hand their requests to DT and wrap the returned rows with
 * Success, logging the exception and returning Failure if anything throws. The virtual-id endpoint
 * first turns newline-separated serial ids into one quoted, comma-joined fragment.
 */
using Apewer;
using Apewer.AspNetBridge;
using System.Collections.Generic;
using System;
using System.Linq;
using Warehouse.WebApi.Model;
using Newtonsoft.Json.Linq;
using One;
using System.Data;

using One.MesReport;
using Warehouse.DAL.Report;
using One.MesReport.Web;

namespace Warehouse.WebApi
{
    public partial class ProductionReportNewController : BaseController
    {
        private readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();

        [HttpPost]
        [Route("api/RroductionReportNew/getComponentVirtualId")]
        public IHttpActionResult getComponentVirtualId(VirtualIdGetRequest request)
        {
            try
            {
                // Splits on CRLF or LF, drops empty entries, then trims and removes duplicates, so
                // "A\r\n B\n\nA" becomes ["A","B"]; a null SerialIds throws here and ends in
                // Failure.
                var sns = request.SerialIds.Split(new string[] { "\r\n", "\n" },StringSplitOptions.RemoveEmptyEntries).ToList().Select(x=>x.Trim()).Distinct().ToArray();

                List<object> dt = new List<object>();
                if (sns.Length > 0)
                {
                    // Doubles single quotes and joins with "','", so ["A","O'B"] gives A','O''B
                    // without the outer quotes.
                    dt = DT.getComponentVirtualId(request, string.Join("','", sns.Select(x => x.Replace("'", "''"))));
                }
                else
                {
                    // With no ids, an empty string is passed instead.
                    dt = DT.getComponentVirtualId(request, "");
                }

                return Success(dt, false, false);
            }
            catch (Exception ex)
            {
                Apewer.Logger.Write<ProductionReportNewController>(ex);
                return Failure(ex);
            }
        }

        [HttpPost]
        [Route("api/RroductionReportNew/getBatchOfRawMaterial")]
        public IHttpActionResult getBatchOfRawMaterial(BatchofRawMaterialRequest request)
        {
            try
            {
                // The request reaches DT unchanged.
                List<object> dt = DT.getBatchOfRawMaterial(request);                

                return Success(dt, false, false);
            }
            catch (Exception ex)
            {
                Apewer.Logger.Write<ProductionReportNewController>(ex);
                return Failure(ex);
            }
        }
    }
}
