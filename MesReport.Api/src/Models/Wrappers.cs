/*
 * Immutable generic carriers whose get-only properties are set once by the constructor and never
 * change afterwards. Because the type arguments are open, a caller can wrap a list, a number or
 * another carrier without declaring a model class. Most carriers hold one value under data, so
 * swapping one for another changes the type name but not the property name. The multi-value
 * carriers (DayNight, Pair, GradeCount, DayRate, FragmentReportRow and the rest) fix each field's
 * name and its position in the constructor.
 */
namespace Warehouse
{
    // Small generic carriers that the controllers and DALs fill positionally and send as JSON
    // (or read back through dynamic). Property names follow what the callers read or the
    // expression they pass; a single value is carried as data.

    public class Ret<T> { public T data { get; } public Ret(T data) { this.data = data; } }

    /// <summary>
    /// Result, ResultModel, DataContent, BridgeValue and JsonResultModel have the same shape as
    /// Ret&lt;T&gt;: a single data property set by the constructor.
    /// </summary>
    public class Result<T> { public T data { get; } public Result(T data) { this.data = data; } }

    public class ResultModel<T> { public T data { get; } public ResultModel(T data) { this.data = data; } }

    public class DataContent<T> { public T data { get; } public DataContent(T data) { this.data = data; } }

    public class BridgeValue<T> { public T data { get; } public BridgeValue(T data) { this.data = data; } }

    public class JsonResultModel<T> { public T data { get; } public JsonResultModel(T data) { this.data = data; } }

    public class DataMessage<T1, T2> { public T1 data { get; } public T2 message { get; } public DataMessage(T1 data, T2 message) { this.data = data; this.message = message; } }

    /// <summary>
    /// Ret&lt;T1, T2&gt; can sit next to Ret&lt;T&gt; because C# tells generic types apart by their
    /// number of type parameters. This one carries text and value instead of data.
    /// </summary>
    public class Ret<T1, T2> { public T1 text { get; } public T2 value { get; } public Ret(T1 text, T2 value) { this.text = text; this.value = value; } }

    public class DayNight<T1, T2> { public T1 day { get; } public T2 night { get; } public DayNight(T1 day, T2 night) { this.day = day; this.night = night; } }

    public class TimedValue<T1, T2> { public T1 value { get; } public T2 times { get; } public TimedValue(T1 value, T2 times) { this.value = value; this.times = times; } }

    public class Pair<T1, T2> { public T1 propor { get; } public T2 hour { get; } public Pair(T1 propor, T2 hour) { this.propor = propor; this.hour = hour; } }

    public class NamedSeries<T1, T2> { public T1 name { get; } public T2 data { get; } public NamedSeries(T1 name, T2 data) { this.name = name; this.data = data; } }

    public class RateSeries<T1, T2> { public T1 name { get; } public T2 data { get; } public RateSeries(T1 name, T2 data) { this.name = name; this.data = data; } }

    public class WorkshopData<T1, T2> { public T1 workshop { get; } public T2 data { get; } public WorkshopData(T1 workshop, T2 data) { this.workshop = workshop; this.data = data; } }

    public class GradeCount<T1, T2, T3> { public T1 name { get; } public T2 num { get; } public T3 grade { get; } public GradeCount(T1 name, T2 num, T3 grade) { this.name = name; this.num = num; this.grade = grade; } }

    public class QelDefects<T1, T2, T3> { public T1 qel { get; } public T2 times { get; } public T3 qeldef { get; } public QelDefects(T1 qel, T2 times, T3 qeldef) { this.qel = qel; this.times = times; this.qeldef = qeldef; } }

    /// <summary>
    /// The constructor's parameters are in the same order as the properties (date, rate, heltotal,
    /// helqualify, week), so callers that build it positionally must pass the values in that order.
    /// </summary>
    public class DayRate<T1, T2, T3, T4, T5>
    {
        public T1 date { get; }
        public T2 rate { get; }
        public T3 heltotal { get; }
        public T4 helqualify { get; }
        public T5 week { get; }
        public DayRate(T1 date, T2 rate, T3 heltotal, T4 helqualify, T5 week) { this.date = date; this.rate = rate; this.heltotal = heltotal; this.helqualify = helqualify; this.week = week; }
    }

    /// <summary>
    /// There is one type parameter per column, so each of the sixteen values keeps whatever type
    /// the caller passes.
    /// </summary>
    public class FragmentReportRow<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16>
    {
        public T1 Key { get; }
        public T2 StatisticsDate { get; }
        public T3 ShiftName { get; }
        public T4 LineName { get; }
        public T5 MaterialLoss { get; }
        public T6 MachineLoss { get; }
        public T7 StringLoss { get; }
        public T8 FoldLoss { get; }
        public T9 LaminatedCapacity { get; }
        public T10 CellCost { get; }
        public T11 PickingQuantity { get; }
        public T12 InputQuantity { get; }
        public T13 ArtificialLoss { get; }
        public T14 FragmentRate { get; }
        public T15 Yield { get; }
        public T16 TargetRate { get; }

        /// <summary>
        /// Arguments are matched by position only. Swapping two arguments of the same type, for
        /// example two loss counts, compiles without error and sends the values under each other's
        /// names.
        /// </summary>
        public FragmentReportRow(T1 key, T2 statisticsDate, T3 shiftName, T4 lineName, T5 materialLoss, T6 machineLoss, T7 stringLoss, T8 foldLoss, T9 laminatedCapacity, T10 cellCost, T11 pickingQuantity, T12 inputQuantity, T13 artificialLoss, T14 fragmentRate, T15 yield, T16 targetRate)
        {
            Key = key; StatisticsDate = statisticsDate; ShiftName = shiftName; LineName = lineName;
            MaterialLoss = materialLoss; MachineLoss = machineLoss; StringLoss = stringLoss; FoldLoss = foldLoss;
            LaminatedCapacity = laminatedCapacity; CellCost = cellCost; PickingQuantity = pickingQuantity; InputQuantity = inputQuantity;
            ArtificialLoss = artificialLoss; FragmentRate = fragmentRate; Yield = yield; TargetRate = targetRate;
        }
    }
}

namespace Warehouse.DTO
{
    /// <summary>
    /// PageInfo has the same single-data shape but lives in Warehouse.DTO, so callers reach it
    /// through that namespace rather than Warehouse.
    /// </summary>
    public class PageInfo<T> { public T data { get; } public PageInfo(T data) { this.data = data; } }
}

namespace Warehouse.Web
{
    /// <summary>
    /// Report has the same single-data shape again, placed in Warehouse.Web.
    /// </summary>
    public class Report<T> { public T data { get; } public Report(T data) { this.data = data; } }
}
