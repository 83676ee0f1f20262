/*
 * Serves a POST endpoint that loads stringer report rows for a time range and returns each row's
 * code, whole minutes and percentage rate, plus a configured setting value. Rows are optionally
 * narrowed to requested codes, then to status "1", and sorted by code. The same sorted list feeds
 * both per-row objects and parallel arrays, so their indexes line up.
 */
#region 引用
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Data;
using System.Linq;
using System.Web;
using Apewer;
using Apewer.AspNetBridge;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.SS.Formula;
using One;





using System.Net.NetworkInformation;
using System.Security.AccessControl;

using System.Security.Claims;
using Warehouse.Models.DeviceModel;
#endregion



namespace Warehouse.WebApi.DeviceReport
{
  public partial class LaminatorController : BaseController
    {
      
       


        /// <summary>
        /// 层压折返率
        /// </summary>
        [Apewer.AspNetBridge.HttpPost, Apewer.AspNetBridge.Route("api/laminator/GetStringerUseRateOld")]
        public IHttpActionResult GetStringerUseRateOld(SearchLaminatorReportModel model)
        {
            try
            {
                // Both times are required; a null or empty value fails before any data access.
                if (string.IsNullOrEmpty(model.BeginTime) || string.IsNullOrEmpty(model.EndTime))
                {
                    return Failure("参数错误");
                }
                string Plano = One.OneProgram.Settings("IP");
                var list = _laminatorDal.GetStringerReport(model);
                var wksList = model.WksIdList.ToList();
                // An empty code list means no code filter is applied.
                if (wksList.Any())
                {
                    list = list.FindAll(x =>
                    {
                        return wksList.Contains(x.code.ToString());
                    }).ToList();
                }
                list = list.FindAll(x => x.status.ToString() == "1").ToList();
                // The setting value is still returned when nothing remains.
                if (list.Count == 0) return Failure("暂无数据", new { PlanNo = Plano });


                list = list.OrderBy(x => x.code).ToList();

                List<object> datalist = new List<object>();

                var wksNos = list.Select(x => x.code.ToString()).ToArray();

                // Divides by 60 and floors, e.g. 125 gives 2.
                var total = list.Select(x => Math.Floor(decimal.Parse(x.total.ToString()) / 60)).ToArray();


                // Rounds to four decimals before scaling, e.g. 0.12344 gives 0.1234, then 12.34.
                var rate = list.Select(x => (decimal.Parse(x.rate.ToString("#0.0000")) * 100)).ToArray();

                // Repeats the array formulas so each object matches the array entries at its
                // index.
                list.ForEach(x => datalist.Add( new { wksno = x.code.ToString(), status = x.status.ToString(), total = Math.Floor(decimal.Parse(x.total.ToString()) / 60), rate = (decimal.Parse(x.rate.ToString("#0.0000")) * 100) }));

                return Success(new
                {
                    datalist,
                    wksNos,
                    total,
                    rate,
                    PlanNo = Plano
                });
            }
            catch (Exception ex)
            {
                // Any exception becomes a failure response.
                return Failure(ex);
            }
        }
        
    }
}
