/*
 * Two POST report endpoints that merge rows from several `DT` queries, picked by the request's
 * process code, and return them through `Success` or `Failure`. `GetMakingProduct` first collects
 * detail rows into one list. It then groups them by cell line and process name with a count. The
 * `ShowList` keeps only groups whose process name is in a fixed list, in that list's order.
 * `ProductionCapacity` first validates the time range, target and area, then widens the range to
 * whole days. It then merges the general and pack rows and sorts them.
 */
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer.AspNetBridge;
using Warehouse.WebApi.Model;
using Warehouse.DAL;
using One;
using Warehouse.DAL.Report;
using One.MesReport.Web;

namespace Warehouse.WebApi
{
    public partial class ProductionReportNewController : BaseController
    {
        /// <summary>
        /// 生产完成情况
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/ProductionReportNew/getMakingProduct")]
        public IHttpActionResult GetMakingProduct(MakingProductModel model)
        {
            try
            {
                List<ResponseData> DetailList = new List<ResponseData>();

                // Any code outside these six, including empty or null, runs the pass-station
                // query. A null code takes this branch, fails on an empty result because null is
                // not "", and skips every later block.
                if (model.ProcessCode != "IV" && model.ProcessCode != "QEL" && model.ProcessCode != "HEL" && model.ProcessCode != "MEL" && model.ProcessCode != "P100" && model.ProcessCode != "JXH")
                {
                    List<ResponseData> rData = new List<ResponseData>();
                    // The configured profile name decides which `DT` variant is called; any
                    // unlisted profile uses the plain one.
                    if (OneProgram.ProfileName == "valbenex")
                    {
                        rData = DT.GetMakingProductReportDetailZR(model);
                    }
                    else if (OneProgram.ProfileName == "乐能报表" || OneProgram.ProfileName == "telnorio" || OneProgram.ProfileName == "测试")
                    {
                        rData = DT.GetMakingProductReportDetailLn(model);
                    }
                    else
                    {
                        rData = DT.GetMakingProductReportDetail(model);
                    }
                    // An empty pass-station result fails the request only when a single process
                    // code was asked for; an empty code still gathers the IV, EL and pack rows.
                    if (!rData.Any() && model.ProcessCode != "")
                    {
                        return Failure("过站数据获取失败");
                    }
                    DetailList.AddRange(rData);
                }
                // Only the empty code gathers every source; a single code reaches just its own
                // block.
                if (model.ProcessCode == "" || model.ProcessCode == "IV")
                {
                    List<ResponseData> ivList = DT.GetIvReportDetail(model);
                    if (ivList.Any())
                    {
                        DetailList.AddRange(ivList);
                    }
                }
                // QEL, HEL, MEL and JXH all use the same EL query, with the model passed as is.
                if (model.ProcessCode == "" || model.ProcessCode == "QEL" || model.ProcessCode == "HEL" || model.ProcessCode == "MEL" || model.ProcessCode == "JXH")
                {
                    List<ResponseData> qelList = DT.GetElReportDetail(model);
                    if (qelList.Any())
                    {
                        DetailList.AddRange(qelList);
                    }
                }

                if (model.ProcessCode == "" || model.ProcessCode == "P100")
                {
                    // This block runs after the others, so the earlier queries still saw the
                    // original code. The second call reuses the same model with its code changed
                    // to P101, and the caller's model keeps P101 afterwards.
                    List<ResponseData> rData = DT.GetPackReportDetail(model);

                    //-------   MOUR01 MINIEL 搬运到装盘过站信息    -------
                    model.ProcessCode = "P101";
                    List<ResponseData> rData2 = DT.GetPackReportDetail(model);
                    if (rData.Any())
                    {
                        DetailList.AddRange(rData);
                    }
                    if (rData2.Any())
                    {
                        DetailList.AddRange(rData2);
                    }

                }



                MakingProductreModel mData = new MakingProductreModel();
                mData.DetailList = DetailList;
                //类目聚合
                var detailData = DetailList.GroupBy(x => new { x.CELLLINECODE, x.CELLLINENAME, x.PROCESSNAME }).Select(p => new { p.Key.CELLLINECODE, p.Key.CELLLINENAME, p.Key.PROCESSNAME, Count = p.Count() }).ToList();
                mData.ShowList = new List<dynamic>();
                //类目聚合
                var typeData = new List<dynamic>();
                //每一行添加一个类目，添加之前判断类目是否存在
                //存在的类目集合
                detailData.ForEach(x => typeData.Add(x.PROCESSNAME));

                //类目赋值
                string[] processName = new string[] { "焊接", "叠层", "前EL", "中EL", "层压", "层压后检验", "装框", "清洗", "IV", "后EL", "全检", "包装", "包装-固定托盘", "接线盒（灌胶前）" };

                // The outer loop fixes the output order by this array. Within one process name,
                // groups keep their first-appearance order from `DetailList`. Groups whose process
                // name is not in the array never reach `ShowList`, though their rows stay in
                // `DetailList`.
                for (int m = 0; m < processName.Length; m++)
                {
                    var type = processName[m];

                    if (typeData.IndexOf(type)>-1)
                    {
                        detailData.ForEach(x =>
                        {

                            if (x.PROCESSNAME == type)
                            {
                                mData.ShowList.Add(new
                                {
                                    CellLineCode = x.CELLLINECODE,
                                    CellLineName = x.CELLLINENAME,
                                    ProcessName = x.PROCESSNAME,
                                    Count = x.Count
                                });
                            }

                        });
                    }
                }

                return Success(mData);

            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }




        /// <summary>
        /// 产能报表
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/ProductionReportNew/productionCapacity")]
        public IHttpActionResult ProductionCapacity(ProductionCapacityModel model)
        {
            try
            {
                if (String.IsNullOrEmpty(model.BeginTime))
                {
                    return Failure("开始时间不能为空");
                }
                if (String.IsNullOrEmpty(model.EndTime))
                {
                    return Failure("结束时间不能为空");
                }
                // Unparseable text makes `DateTime.Parse` throw, which the catch below turns into
                // a failure response.
                var startTime = DateTime.Parse(model.BeginTime);
                var endTime = DateTime.Parse(model.EndTime);
                if (startTime > endTime)
                {
                    return Failure("开始时间不能大于结束时间");
                }
                // The span check uses the parsed values, including any time of day, before they
                // are widened. A start on the 10th passes with an end on the 10th of the next
                // month at the same time, but fails with an end on the 11th.
                if (startTime.AddMonths(1) < endTime)
                {
                    return Failure("时间跨度不能大于一个月");
                }
                // The range is widened to cover the whole first and last day.
                model.BeginTime = startTime.ToString("yyyy-MM-dd 00:00:00");
                model.EndTime = endTime.ToString("yyyy-MM-dd 23:59:59");

                // Zero is rejected as well as negative values.
                if (model.TargetNum <= 0)
                {
                    return Failure("目标值不能小于0");
                }

                if (String.IsNullOrEmpty(model.AreaCode))
                {
                    return Failure("车间不能为空");
                }

                List<dynamic> dataList = new List<dynamic>();

                // An empty code fetches both sources, P100 fetches only pack rows, and any other
                // code fetches only the general rows.
                if (String.IsNullOrEmpty(model.ProcessCode) || model.ProcessCode != "P100")
                {
                    var data = DT.GetProductionCapacity(model);
                    dataList.AddRange(data);
                }
                if (String.IsNullOrEmpty(model.ProcessCode) || model.ProcessCode == "P100")
                {
                    List<object> Packdata = DT.GetProductionCapacityPack(model);
                    dataList.AddRange(Packdata);
                }

                //按照时间排序
                dataList.Sort((x, y) => int.Parse(x.seq.ToString()).CompareTo(int.Parse(y.seq.ToString())) * 2 - DateTime.Parse(x.dateStr.ToString()).CompareTo(DateTime.Parse(y.dateStr.ToString())));

                // The rows were just sorted by doubling the `seq` comparison so it outweighs the
                // date comparison. Lower `seq` comes first, and ties put later `dateStr` first
                // because that comparison is negated. Each row must expose a parseable `seq` and
                // `dateStr`, or the sort throws.
                List<object> dateList = dataList;
                return Success(dateList.ToList());
            }
            catch (Exception ex)
            {
                // Exceptions from parsing, sorting or the queries all end up here.
                return Failure(ex);
            }
        }



    }
}
