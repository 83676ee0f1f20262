/*
 * Builds a laminator fault-rate report for a POST request from a time range and an optional set of
 * workshop codes. Rows come from _laminatorDal.GetStringerReport, are narrowed to the selected
 * codes and to status 3, then sorted by code. The response carries per-row objects plus parallel
 * arrays, with the configured IP included.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Apewer;
using Apewer.Web;
using One.MesReport;
using System.Linq;
using Warehouse.Models.DeviceModel;
using Apewer.AspNetBridge;

namespace Warehouse.WebApi.DeviceReport
{
    public partial class LaminatorController : BaseController
    {

        #region 层压机监控相关接口

        /// <summary>
        /// 获取层压机故障率报表
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("api/laminator/GetStringerFaultRateOld")]
        public IHttpActionResult GetStringerFaultRateOld(SearchLaminatorReportModel model)
        {
            // An exception here, such as from the data layer or the decimal parsing below, is
            // returned through Failure(ex) instead of propagating.
            try
            {
                //验证参数
                if (string.IsNullOrEmpty(model.BeginTime) || string.IsNullOrEmpty(model.EndTime))
                {
                    return Failure("参数错误");
                }
                // The IP is sent back in both the no-data and success responses.
                var ip = One.OneProgram.Settings("IP");
                var list = _laminatorDal.GetStringerReport(model);          //报表数据
                //如果有选选中的workshop，挑出选中的
                var wksList = model.WksIdList.ToList();
                if (wksList.Any())
                {
                    // Codes are compared as text against the selected ids; an empty selection
                    // keeps every row.
                    list = list.FindAll(x => wksList.Contains(x.code.ToString())).ToList();
                }

                //只取状态是3的数据
                list = list.FindAll(x => x.status.ToString() == "3").ToList();
                // The status filter is applied before this check, so rows only in other statuses
                // still count as no data.
                if (list.Count == 0)
                {
                    return Failure("暂无数据", new { ip });
                }
                list = list.OrderBy(x => x.code).ToList();                                                                   //根据编号排序

                var codeList = new List<object>();                                          //层压编号
                // These arrays and codeList share the sorted order, so each index refers to the
                // same row.
                var heiliList = list.Select(x => x.code.ToString()).ToArray();              //机台
                // Total is divided by 60 and floored, so 125 becomes 2.
                var success = list.Select(x => (Math.Floor(Decimal.Parse(x.total.ToString()) / 60))).ToArray();       //产量
                // Rate is formatted to four decimals, then scaled to a percentage, so 0.25 becomes
                // "0.2500" and then 25.00.
                var rateList = list.Select(x => Decimal.Parse(x.rate.ToString("#0.0000")) * 100).ToArray();        //比率
                list.ForEach(x =>
                {
                    codeList.Add(new
                    {
                        unitId = x.code.ToString(),
                        tmpl = x.status.ToString(),
                        total = Math.Floor(Decimal.Parse(x.total.ToString()) / 60),
                        rate = Decimal.Parse(x.rate.ToString("#0.0000")) * 100,
                    });
                });
                return Success(new
                {
                    list = codeList,
                    heiliList = heiliList,
                    totalList = success,
                    successRateList = rateList,
                    ip = ip
                });
            }
            catch (Exception ex)
            {

                return Failure(ex);
            }

        }
        #endregion


    }
}
