/*
 * Rebuilds a saved home-board snapshot for one workshop and start time from stored rows keyed by
 * type. GetSaveData fetches the rows through _homeBoardDal and picks each metric by its Type text.
 * It substitutes defaults for missing rates and growth values and parses the stored chart JSON
 * back into objects. Everything is returned as one anonymous object whose property names match the
 * stored keys. An exception is logged with the workshop and time and yields null, as does an empty
 * row set.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Web;
using Warehouse.Models.HomeBoard;

namespace Warehouse.WebApi.HomeBoard
{
    public partial class HomeBoardController : BaseController
    {
        /// <summary>
        /// Returns null both when nothing is stored and when reading fails, so a caller cannot tell
        /// the two apart and must treat null as "no snapshot".
        /// </summary>
        private object GetSaveData(GetHomeBoardModel model)
        {
            try
            {
                // Each returned row is read dynamically through Type and Value. Type is compared
                // through ToString, so a key matches by its text whatever the underlying type is.
                var list = _homeBoardDal.GetSaveData(model.SearchBeginTime, model.WorkShopId);
                // An empty row set skips straight to return null. A non-empty set with some keys
                // absent still returns an object, with "0%", 0 or null in place of each missing
                // value.
                if (list.Any())
                {
                    // If a key appears more than once, FirstOrDefault uses only the first row in
                    // list order. If a key is absent, the ?. leaves the data null instead of
                    // throwing.
                    dynamic finishProductRateObj = list.FirstOrDefault(x => x.Type.ToString() == "finishProductRate");
                    dynamic finishProductRateData = finishProductRateObj?.Value;

                    dynamic finishProductRateGrowObj = list.FirstOrDefault(x => x.Type.ToString() == "finishProductRateGrow");
                    dynamic finishProductRateGrowData = finishProductRateGrowObj?.Value;

                    dynamic finishProductThanRateObj = list.FirstOrDefault(x => x.Type.ToString() == "finishProductThanRate");
                    dynamic finishProductThanRateData = finishProductThanRateObj?.Value;

                    dynamic finishProductThanGrowObj = list.FirstOrDefault(x => x.Type.ToString() == "finishProductThanGrow");
                    dynamic finishProductThanGrowData = finishProductThanGrowObj?.Value;




                    // The string, once and straight groups repeat the same four keys as the
                    // finish-product group: rate, rate growth, than rate and than growth.
                    dynamic stringRateObj = list.FirstOrDefault(x => x.Type.ToString() == "stringRate");
                    dynamic stringRateData = stringRateObj?.Value;


                    dynamic stringRateGrowObj = list.FirstOrDefault(x => x.Type.ToString() == "stringRateGrow");
                    dynamic stringRateGrowData = stringRateGrowObj?.Value;

                    dynamic stringThanRateObj = list.FirstOrDefault(x => x.Type.ToString() == "stringThanRate");
                    dynamic stringThanRateData = stringThanRateObj?.Value;

                    dynamic stringThanGrowObj = list.FirstOrDefault(x => x.Type.ToString() == "stringThanGrow");
                    dynamic stringThanGrowData = stringThanGrowObj?.Value;



                    dynamic onceRateObj = list.FirstOrDefault(x => x.Type.ToString() == "onceRate");
                    dynamic onceRateData = onceRateObj?.Value;


                    dynamic onceRateGrowObj = list.FirstOrDefault(x => x.Type.ToString() == "onceRateGrow");
                    dynamic onceRateGrowData = onceRateGrowObj?.Value;

                    dynamic onceThanRateObj = list.FirstOrDefault(x => x.Type.ToString() == "onceThanRate");
                    dynamic onceThanRateData = onceThanRateObj?.Value;

                    dynamic onceThanGrowObj = list.FirstOrDefault(x => x.Type.ToString() == "onceThanGrow");
                    dynamic onceThanGrowData = onceThanGrowObj?.Value;






                    dynamic straightRateObj = list.FirstOrDefault(x => x.Type.ToString() == "straightRate");
                    dynamic straightRateData = straightRateObj?.Value;


                    dynamic straightRateGrowObj = list.FirstOrDefault(x => x.Type.ToString() == "straightRateGrow");
                    dynamic straightRateGrowData = straightRateGrowObj?.Value;

                    dynamic straightThanRateObj = list.FirstOrDefault(x => x.Type.ToString() == "straightThanRate");
                    dynamic straightThanRateData = straightThanRateObj?.Value;

                    dynamic straightThanGrowObj = list.FirstOrDefault(x => x.Type.ToString() == "straightThanGrow");
                    dynamic straightThanGrowData = straightThanGrowObj?.Value;


                    // These rows hold JSON text in Value, which is parsed further down. Here they
                    // are only looked up.
                    dynamic stringChartDataObj = list.FirstOrDefault(x => x.Type.ToString() == "stringChartData");
                    dynamic stringChartData = stringChartDataObj?.Value;

                    dynamic straightChartDataObj = list.FirstOrDefault(x => x.Type.ToString() == "straightChartData");
                    dynamic straightChartData = straightChartDataObj?.Value;

                    dynamic badChartDataObj = list.FirstOrDefault(x => x.Type.ToString() == "badChartData");
                    dynamic badChartData = badChartDataObj?.Value;

                    dynamic stationCapacityDataObj = list.FirstOrDefault(x => x.Type.ToString() == "stationCapacityData");
                    dynamic stationCapacityData = stationCapacityDataObj?.Value;

                    dynamic workOrderFinishDataObj = list.FirstOrDefault(x => x.Type.ToString() == "workOrderFinishData");
                    dynamic workOrderFinishData = workOrderFinishDataObj?.Value;

                    dynamic stationWorkDataObj = list.FirstOrDefault(x => x.Type.ToString() == "stationWorkData");
                    dynamic stationWorkData = stationWorkDataObj?.Value;

                    dynamic powerTrendDataObj = list.FirstOrDefault(x => x.Type.ToString() == "powerTrendData");
                    dynamic powerTrendData = powerTrendDataObj?.Value;


                    // Rate values pass through exactly as stored and become "0%" only when the row
                    // or its value is null.
                    var Fpr0 = finishProductRateData == null ? "0%" : finishProductRateData;
                    // Growth values go through int.Parse, so a stored "3" gives 3 and a null gives
                    // 0. Text such as "1.5" or "" throws FormatException, and the catch below then
                    // discards the whole snapshot, not just this field.
                    var Fprg0 = finishProductRateGrowData == null ? 0 : int.Parse(finishProductRateGrowData);
                    var Ftr0 = finishProductThanRateData == null ? "0%" : finishProductThanRateData;
                    var Ftg0 = finishProductThanGrowData == null ? 0 : int.Parse(finishProductThanGrowData);

                    // The suffix separates the groups: 0 is finish product, no suffix is string, 1
                    // is once and 2 is straight. Keep the suffix consistent when adding or moving
                    // a group, or values land under the wrong property.
                    var Fpr = stringRateData == null ? "0%" : stringRateData;
                    var Fprg = stringRateGrowData == null ? 0 : int.Parse(stringRateGrowData);
                    var Ftr = stringThanRateData == null ? "0%" : stringThanRateData;
                    var Ftg = stringThanGrowData == null ? 0 : int.Parse(stringThanGrowData);

                    var Fpr1 = onceRateData == null ? "0%" : onceRateData;
                    var Fprg1 = onceRateGrowData == null ? 0 : int.Parse(onceRateGrowData);
                    var Ftr1 = onceThanRateData == null ? "0%" : onceThanRateData;
                    var Ftg1 = onceThanGrowData == null ? 0 : int.Parse(onceThanGrowData);



                    var Fpr2 = straightRateData == null ? "0%" : straightRateData;
                    var Fprg2 = straightRateGrowData == null ? 0 : int.Parse(straightRateGrowData);
                    var Ftr2 = straightThanRateData == null ? "0%" : straightThanRateData;
                    var Ftg2 = straightThanGrowData == null ? 0 : int.Parse(straightThanGrowData);



                    // DeserializeObject<object> yields a Json.NET token tree rather than a typed
                    // model, so whatever shape was saved is handed back unchanged for
                    // serialization. Malformed JSON throws and, through the catch, nulls the
                    // entire result.
                    var chartData = stringChartData != null ? JsonConvert.DeserializeObject<object>(stringChartData) : null;
                    var chartData1 = straightChartData != null ? JsonConvert.DeserializeObject<object>(straightChartData) : null;
                    var chartData2 = badChartData != null ? JsonConvert.DeserializeObject<object>(badChartData) : null;
                    var chartData3 = stationCapacityData != null ? JsonConvert.DeserializeObject<object>(stationCapacityData) : null;
                    var chartData4 = workOrderFinishData != null ? JsonConvert.DeserializeObject<object>(workOrderFinishData) : null;
                    var chartData5 = stationWorkData != null ? JsonConvert.DeserializeObject<object>(stationWorkData) : null;
                    var chartData6 = powerTrendData != null ? JsonConvert.DeserializeObject<object>(powerTrendData) : null;


                    // The property names equal the stored Type keys, so the reader of this object
                    // sees the same names that were saved. Renaming either side breaks that
                    // correspondence silently, leaving the value at its default.
                    return new
                    {
                        finishProductRate = Fpr0,
                        finishProductRateGrow = Fprg0,
                        finishProductThanRate = Ftr0,
                        finishProductThanGrow = Ftg0,


                        stringRate = Fpr,
                        stringRateGrow = Fprg,
                        stringThanRate = Ftr,
                        stringThanGrow = Ftg,


                        onceRate = Fpr1,
                        onceRateGrow = Fprg1,
                        onceThanRate = Ftr1,
                        onceThanGrow = Ftg1,

                        straightRate = Fpr2,
                        straightRateGrow = Fprg2,
                        straightThanRate = Ftr2,
                        straightThanGrow = Ftg2,

                        stringChartData = chartData,
                        straightChartData = chartData1,
                        badChartData = chartData2,
                        stationCapacityData = chartData3,
                        workOrderFinishData = chartData4,
                        stationWorkData = chartData5,
                        powerTrendData = chartData6
                    };

                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed rather than rethrown. The message records
                // the workshop id, the search start time and the exception text for tracing.
                _logger.AddErrorLog(ex, string.Format("【读取存档】{0}--{1}----{2}", model.WorkShopId, model.SearchBeginTime, ex.Message));
            }
            // Reached after a caught exception or when the row set was empty.
            return null;
        }

    }
}
