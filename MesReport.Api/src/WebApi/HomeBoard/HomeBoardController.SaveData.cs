/*
 * Archives one snapshot of home-board figures by writing one row per figure through
 * _homeBoardDal.AddHomeBoard. Each row carries the workshop id, the parsed search start time, a
 * Type tag naming the figure, and a text Value. The four rate groups (finishProduct, string, once,
 * straight) each write four rows: rate, rate growth, "than" rate and "than" growth. A group is
 * written only when its main rate text is non-empty and differs from "0.00%". The chart and list
 * blocks are serialized to JSON with Newtonsoft.Json and written whenever they are present.
 * Everything runs inside one try block, so the first failure ends the save and is only logged.
 */
using System;
using Warehouse.Models.HomeBoard;
using Newtonsoft.Json;
namespace Warehouse.WebApi.HomeBoard
{
    public partial class HomeBoardController : BaseController
    {
        /// <summary>
        /// 数据存档
        /// </summary>
        public void SaveData(GetHomeBoardModel model, dynamic data)
        {
            // Steps run in a fixed order: finishProduct, string, once and straight rates, then
            // stringChart, straightChart, bad, stationCapacity, workOrderFinish, stationWork and
            // powerTrend. An exception at any step skips every later step. Rows already passed to
            // AddHomeBoard are not undone here. The method returns normally either way, so the
            // caller cannot tell a full save from a partial one.
            try
            {
                // data is dynamic, so finishProductRate must exist on the object and be non-null.
                // Calling ToString through a null dynamic reference throws a
                // RuntimeBinderException. The catch block handles that exception and the remaining
                // groups are skipped.
                if (!string.IsNullOrEmpty(data.finishProductRate.ToString()))
                {
                    // This is an exact text comparison. "0.00%" suppresses all four rows of the
                    // group. "0%", "0.0%" or "12.50%" all pass, and "12.50%" writes four rows.
                    // Only the main rate is tested this way.
                    if (data.finishProductRate.ToString() != "0.00%")
                    {
                        // Every row built in this call gets the same WorkShop and CreateTime.
                        // CreateTime is the search start parsed from model.SearchBeginTime, not
                        // the moment of saving. DateTime.Parse uses the current culture and throws
                        // FormatException on text it cannot read, which ends the save before the
                        // first row.
                        Models.mesModel.HomeBoard Model = new Models.mesModel.HomeBoard()
                        {
                            WorkShop = model.WorkShopId.ToString(),
                            CreateTime = DateTime.Parse(model.SearchBeginTime),
                            Type = "finishProductRate",
                            Value = data.finishProductRate.ToString()
                        };
                        // The rate row is added before its companions. If reading
                        // finishProductRateGrow then fails, this row is already stored without
                        // them.
                        _homeBoardDal.AddHomeBoard(Model);


                        // The growth value is not checked for empty text or zero. It is stored
                        // whenever the main rate passed the two checks above.
                        Model = new Models.mesModel.HomeBoard()
                        {
                            WorkShop = model.WorkShopId.ToString(),
                            CreateTime = DateTime.Parse(model.SearchBeginTime),
                            Type = "finishProductRateGrow",
                            Value = data.finishProductRateGrow.ToString()
                        };
                        _homeBoardDal.AddHomeBoard(Model);

                        // The "than" rate goes in under its own Type tag, so a reader of these
                        // rows has to match Type names exactly as spelled here.
                        Model = new Models.mesModel.HomeBoard()
                        {
                            WorkShop = model.WorkShopId.ToString(),
                            CreateTime = DateTime.Parse(model.SearchBeginTime),
                            Type = "finishProductThanRate",
                            Value = data.finishProductThanRate.ToString()
                        };
                        _homeBoardDal.AddHomeBoard(Model);


                        Model = new Models.mesModel.HomeBoard()
                        {
                            WorkShop = model.WorkShopId.ToString(),
                            CreateTime = DateTime.Parse(model.SearchBeginTime),
                            Type = "finishProductThanGrow",
                            Value = data.finishProductThanGrow.ToString()
                        };
                        _homeBoardDal.AddHomeBoard(Model);


                    }

                }
                // The string group uses the same two gates and the same four-row layout as
                // finishProduct. Only the dynamic member names and Type tags differ.
                if (!string.IsNullOrEmpty(data.stringRate.ToString()))
                {
                    // A string rate of "0.00%" skips stringRate, stringRateGrow, stringThanRate
                    // and stringThanGrow together.
                    if (data.stringRate.ToString() != "0.00%")
                    {
                        Models.mesModel.HomeBoard Model = new Models.mesModel.HomeBoard()
                        {
                            WorkShop = model.WorkShopId.ToString(),
                            CreateTime = DateTime.Parse(model.SearchBeginTime),
                            Type = "stringRate",
                            Value = data.stringRate.ToString()
                        };
                        _homeBoardDal.AddHomeBoard(Model);


                        Model = new Models.mesModel.HomeBoard()
                        {
                            WorkShop = model.WorkShopId.ToString(),
                            CreateTime = DateTime.Parse(model.SearchBeginTime),
                            Type = "stringRateGrow",
                            Value = data.stringRateGrow.ToString()
                        };
                        _homeBoardDal.AddHomeBoard(Model);

                        Model = new Models.mesModel.HomeBoard()
                        {
                            WorkShop = model.WorkShopId.ToString(),
                            CreateTime = DateTime.Parse(model.SearchBeginTime),
                            Type = "stringThanRate",
                            Value = data.stringThanRate.ToString()
                        };
                        _homeBoardDal.AddHomeBoard(Model);


                        Model = new Models.mesModel.HomeBoard()
                        {
                            WorkShop = model.WorkShopId.ToString(),
                            CreateTime = DateTime.Parse(model.SearchBeginTime),
                            Type = "stringThanGrow",
                            Value = data.stringThanGrow.ToString()
                        };
                        _homeBoardDal.AddHomeBoard(Model);

                    }
                }
                // The once group repeats the pattern, gated on onceRate.
                if (!string.IsNullOrEmpty(data.onceRate.ToString()))
                {
                    if (data.onceRate.ToString() != "0.00%")
                    {
                        Models.mesModel.HomeBoard Model = new Models.mesModel.HomeBoard()
                        {
                            WorkShop = model.WorkShopId.ToString(),
                            CreateTime = DateTime.Parse(model.SearchBeginTime),
                            Type = "onceRate",
                            Value = data.onceRate.ToString()
                        };
                        _homeBoardDal.AddHomeBoard(Model);


                        Model = new Models.mesModel.HomeBoard()
                        {
                            WorkShop = model.WorkShopId.ToString(),
                            CreateTime = DateTime.Parse(model.SearchBeginTime),
                            Type = "onceRateGrow",
                            Value = data.onceRateGrow.ToString()
                        };
                        _homeBoardDal.AddHomeBoard(Model);

                        Model = new Models.mesModel.HomeBoard()
                        {
                            WorkShop = model.WorkShopId.ToString(),
                            CreateTime = DateTime.Parse(model.SearchBeginTime),
                            Type = "onceThanRate",
                            Value = data.onceThanRate.ToString()
                        };
                        _homeBoardDal.AddHomeBoard(Model);


                        Model = new Models.mesModel.HomeBoard()
                        {
                            WorkShop = model.WorkShopId.ToString(),
                            CreateTime = DateTime.Parse(model.SearchBeginTime),
                            Type = "onceThanGrow",
                            Value = data.onceThanGrow.ToString()
                        };
                        _homeBoardDal.AddHomeBoard(Model);

                    }
                }
                // The straight group repeats the pattern, gated on straightRate. It is the last
                // group of scalar figures before the chart blocks.
                if (!string.IsNullOrEmpty(data.straightRate.ToString()))
                {
                    if (data.straightRate.ToString() != "0.00%")
                    {
                        Models.mesModel.HomeBoard Model = new Models.mesModel.HomeBoard()
                        {
                            WorkShop = model.WorkShopId.ToString(),
                            CreateTime = DateTime.Parse(model.SearchBeginTime),
                            Type = "straightRate",
                            Value = data.straightRate.ToString()
                        };
                        _homeBoardDal.AddHomeBoard(Model);


                        Model = new Models.mesModel.HomeBoard()
                        {
                            WorkShop = model.WorkShopId.ToString(),
                            CreateTime = DateTime.Parse(model.SearchBeginTime),
                            Type = "straightRateGrow",
                            Value = data.straightRateGrow.ToString()
                        };
                        _homeBoardDal.AddHomeBoard(Model);

                        Model = new Models.mesModel.HomeBoard()
                        {
                            WorkShop = model.WorkShopId.ToString(),
                            CreateTime = DateTime.Parse(model.SearchBeginTime),
                            Type = "straightThanRate",
                            Value = data.straightThanRate.ToString()
                        };
                        _homeBoardDal.AddHomeBoard(Model);


                        Model = new Models.mesModel.HomeBoard()
                        {
                            WorkShop = model.WorkShopId.ToString(),
                            CreateTime = DateTime.Parse(model.SearchBeginTime),
                            Type = "straightThanGrow",
                            Value = data.straightThanGrow.ToString()
                        };
                        _homeBoardDal.AddHomeBoard(Model);

                    }
                }
                
                // This block is gated on null only, unlike the blocks below that test Count. A
                // present but empty collection here is still serialized and stored, for example as
                // "[]".
                if(data.stringChartData!=null)//产线图表数据
                {
                    // SerializeObject turns the whole chart object into one JSON string. The full
                    // chart is therefore stored in a single Value rather than as one row per
                    // point.
                    Models.mesModel.HomeBoard Model = new Models.mesModel.HomeBoard()
                    {
                        WorkShop = model.WorkShopId.ToString(),
                        CreateTime = DateTime.Parse(model.SearchBeginTime),
                        Type = "stringChartData",
                        Value = JsonConvert.SerializeObject(data.stringChartData)
                    };
                    _homeBoardDal.AddHomeBoard(Model);
                   
                }
                // Count is bound at run time. It needs straightChartData to be non-null and to
                // expose Count, otherwise a RuntimeBinderException stops the remaining chart
                // saves. A Count of 0 writes nothing for this Type.
                if (data.straightChartData.Count != 0)//直通方式图表数据
                {
                    Models.mesModel.HomeBoard Model = new Models.mesModel.HomeBoard()
                    {
                        WorkShop = model.WorkShopId.ToString(),
                        CreateTime = DateTime.Parse(model.SearchBeginTime),
                        Type = "straightChartData",
                        Value = JsonConvert.SerializeObject(data.straightChartData)
                    };
                    _homeBoardDal.AddHomeBoard(Model);

                }
                // The bad-item chart uses the same Count gate. With 0 entries, no badChartData row
                // appears for this workshop and time.
                if (data.badChartData.Count != 0)//不良图表数据
                {
                    Models.mesModel.HomeBoard Model = new Models.mesModel.HomeBoard()
                    {
                        WorkShop = model.WorkShopId.ToString(),
                        CreateTime = DateTime.Parse(model.SearchBeginTime),
                        Type = "badChartData",
                        Value = JsonConvert.SerializeObject(data.badChartData)
                    };
                    _homeBoardDal.AddHomeBoard(Model);

                }
                // The station capacity list is stored as one JSON row when it has at least one
                // entry.
                if (data.stationCapacityData.Count != 0)//工位产能数据
                {
                    Models.mesModel.HomeBoard Model = new Models.mesModel.HomeBoard()
                    {
                        WorkShop = model.WorkShopId.ToString(),
                        CreateTime = DateTime.Parse(model.SearchBeginTime),
                        Type = "stationCapacityData",
                        Value = JsonConvert.SerializeObject(data.stationCapacityData)
                    };
                    _homeBoardDal.AddHomeBoard(Model);

                }
                // Work order completion data follows the same Count gate and single JSON row.
                if (data.workOrderFinishData.Count != 0)//工单完成数据
                {
                    Models.mesModel.HomeBoard Model = new Models.mesModel.HomeBoard()
                    {
                        WorkShop = model.WorkShopId.ToString(),
                        CreateTime = DateTime.Parse(model.SearchBeginTime),
                        Type = "workOrderFinishData",
                        Value = JsonConvert.SerializeObject(data.workOrderFinishData)
                    };
                    _homeBoardDal.AddHomeBoard(Model);

                }
                // Station energy data is stored the same way, as one JSON string under Type
                // "stationWorkData".
                if (data.stationWorkData.Count != 0)//工位能耗数据
                {
                    Models.mesModel.HomeBoard Model = new Models.mesModel.HomeBoard()
                    {
                        WorkShop = model.WorkShopId.ToString(),
                        CreateTime = DateTime.Parse(model.SearchBeginTime),
                        Type = "stationWorkData",
                        Value = JsonConvert.SerializeObject(data.stationWorkData)
                    };
                    _homeBoardDal.AddHomeBoard(Model);
                }
                // The power trend is the last block. A failure on any earlier step means this row
                // is never written for this call.
                if (data.powerTrendData.Count != 0)
                {
                    Models.mesModel.HomeBoard Model = new Models.mesModel.HomeBoard()
                    {
                        WorkShop = model.WorkShopId.ToString(),
                        CreateTime = DateTime.Parse(model.SearchBeginTime),
                        Type = "powerTrendData",
                        Value = JsonConvert.SerializeObject(data.powerTrendData)
                    };
                    _homeBoardDal.AddHomeBoard(Model);
                }




            }
            catch (Exception ex)
            {
                // The exception is logged with a fixed prefix plus its message and then swallowed.
                // The log entry is the only trace of a partial or failed save.
                _logger.AddErrorLog(ex, "【数据存档】" + ex.Message);
            }
        }
    }
}
