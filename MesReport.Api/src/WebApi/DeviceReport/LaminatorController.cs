/*
 * Serves a POST endpoint that reports laminator fault statistics for a required time range. It
 * loads report rows and a scanner list from the data layer, then keeps only rows whose code is in
 * that list and whose status is 3. The remaining rows are sorted by code and returned both as
 * parallel arrays and as per-row objects, along with the "IP" setting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Apewer;
using Apewer.Web;
using Apewer.AspNetBridge;
using Warehouse.Models;
using Warehouse.Models.DeviceModel;
using Warehouse.DAL;
using One;

namespace Warehouse.WebApi.DeviceReport
{
    public partial class LaminatorController : BaseController
    {
        [HttpPost, Route("api/laminator/GetFaultRate")]
        public IHttpActionResult GetFaultRate(SearchLaminatorReportModel model)
        {
            try
            {
                if (string.IsNullOrEmpty(model.BeginTime) || string.IsNullOrEmpty(model.EndTime))
                {
                    return Failure("未指定时间范围");
                }
                var ip = OneProgram.Settings("IP");
                var faultRate = _laminatorDal.GetLaminatorReport(model);
                var wksList = model.WksIdList.ToList();
                var data = _laminatorDal.GetLaminatorWKsReport(model);
                string[] Wks = new string[data.Count];
                for (int i = 0; i < data.Count; i++)
                {
                    Wks[i] = data[i].scanner_id;
                }
                // When the data layer returns no scanners, this filter is skipped and rows with
                // every code pass.
                if (Wks.Any())
                {

                    faultRate = faultRate.FindAll(x => Wks.ToList().Contains(x.code.ToString())).ToList();
                }
                faultRate = faultRate.FindAll(x => x.status.ToString() == "3").ToList();
                if (faultRate.Count == 0)
                {
                    // The IP setting is still sent back when nothing matches.
                    return Failure("暂无数据", new { ip });
                }
                faultRate = faultRate.OrderBy(x => x.code).ToList();
                object[] code = faultRate.Select(x => x.code.ToString()).ToArray();
                // The total is divided by 60 and floored, so 125 becomes 2.
                object[] yield = faultRate.Select(x => Math.Floor(decimal.Parse(x.total.ToString()) / 60)).ToArray();
                // The rate is rounded to four decimals before scaling, so 0.123456 becomes
                // "0.1235" and then 12.35.
                object[] rate = faultRate.Select(x => decimal.Parse(x.rate.ToString("#0.0000")) * 100).ToArray();
                List<object> _List = new List<object>();
                faultRate.ForEach(x =>
                {
                    _List.Add(new { name = x.code.ToString(), status = x.status.ToString(), value = Math.Floor(decimal.Parse(x.total.ToString()) / 60), rate = decimal.Parse(x.rate.ToString("#0.0000")) * 100 });
                });

                return Success(new { fault = _List, faultRate = code, yield = yield, rate = rate, ip = ip });
            }
            catch (Exception ex)
            {
                // Any exception, including a parse failure above, becomes a failure response.
                return Failure(ex);
            }
        }
    }
}
