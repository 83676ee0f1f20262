/*
 * Stores uploaded view results as files, with one record per profile, template and whole hour,
 * then reads the JSON in those files back to build dashboard data. Saving goes through the text
 * overload, which checks the date, and then the int overload, which writes the file before
 * inserting the record that points at it. Dashboard queries fetch result records from the accessor
 * and load each file through Read or ReadLists. Files that are missing or cannot be parsed are
 * skipped, and the remaining rows are filtered or aggregated in memory. History and inventory rows
 * are tagged with the day of the result they came from, not with any date inside the file.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace One.MesGroup.View
{

    /// <summary>
    /// 视图服务：保存同步工具与定时任务送来的视图结果（文件记在 view_result），并从最新的结果汇总看板数据。
    /// </summary>
    public class Service : ServiceBase<Accessor>
    {

        public Service() { }

        public Service(IDbClient source) : base(new Accessor(source)) { }

        #region 结果

        /// <summary>保存视图结果，时间节点以文本给出；返回错误信息。</summary>
        public string SyncDataToLocal(byte[] data, string profile, string template, string year, string month, string day, string hour)
        {
            var y = year.Int32();
            var m = month.Int32();
            var d = day.Int32();
            // Year and month are checked before DaysInMonth is called, so it only sees a valid
            // month. For example, month 2 of a leap year gives 29, so day "30" is rejected here.
            if (y < 1 || m < 1 || m > 12 || d < 1 || d > DateTime.DaysInMonth(y, m)) return "时间节点无效。";
            // Hour is not checked here; the int overload rejects values outside 0 to 23.
            return SyncDataToLocal(data, profile, template, y, m, d, hour.Int32());
        }

        /// <summary>保存视图结果；返回错误信息。</summary>
        public string SyncDataToLocal(byte[] data, string profile, string template, int year, int month, int day, int hour)
        {
            if (data == null || data.Length < 1) return "文件内容为空";
            if (template.IsEmpty()) return "未指定模板。";
            if (hour < 0 || hour > 23) return "时间节点无效。";
            var result = new Result();
            result.Year = year;
            result.Month = month;
            result.Day = day;
            result.Hour = hour;
            // The stamp marks the start of the hour, so its minutes and seconds are zero.
            result.Stamp = new DateTime(year, month, day, hour, 0, 0).Stamp();
            // A null profile is stored as an empty string.
            result.Profile = profile ?? "";
            result.Template = template;
            // The file is written first so that its path can be stored in the record; its name is
            // "view-" followed by a generated key.
            result.FilePath = Report.Service.WriteReportFile(data, "view-" + TextUtility.Key());
            // The accessor's insert message is returned as the error text.
            return Dao.Insert(result, true);
        }

        /// <summary>每个配置文件与模板的最新结果；year 为 0 时不限时间，否则截止到指定的整点。</summary>
        public Result[] ListResult(int year, int month, int day, int hour, string profile = null, string template = null)
        {
            // Any year below 1, including 0, removes the time limit and also ignores month, day
            // and hour.
            if (year < 1) return Dao.ListResult(profile, template);
            return Dao.ListResult(year, month, day, hour, profile, template);
        }

        public Result GetResult(string key) => Dao.Get<Result>(key);

        /// <summary>读取结果文件中的 JSON，并转为 T；文件不存在或无法解析时返回 null。</summary>
        static T Read<T>(Result result) where T : class
        {
            // A record whose file has been removed gives null instead of throwing.
            if (result == null || result.FilePath.IsEmpty() || !File.Exists(result.FilePath)) return null;
            // The null-conditional covers text that Json.From cannot turn into JSON.
            return Json.From(File.ReadAllText(result.FilePath))?.Object<T>();
        }

        /// <summary>
        /// Merges the JSON arrays of all results into one list. Results with unreadable files add
        /// nothing, and null elements are dropped.
        /// </summary>
        List<T> ReadLists<T>(IEnumerable<Result> results) where T : class
        {
            var list = new List<T>();
            foreach (var result in results)
            {
                var items = Read<List<T>>(result);
                if (items != null) list.AddRange(items.Where(x => x != null));
            }
            return list;
        }

        #endregion

        #region 看板

        /// <summary>高管看板：模板的最新结果。</summary>
        public List<viewData> QueryManagerSynDashboard(string template)
        {
            // Each file for this template holds one viewData object, unlike the list-shaped files
            // read below.
            return Dao.ListResult(null, template).Select(x => Read<viewData>(x)).Where(x => x != null).ToList();
        }

        /// <summary>库存（时点）：各基地最新结果中的库存，factories 为空时不筛选基地。</summary>
        public List<InventoryModel> QueryInventoryDetail(string template, List<string> factories)
        {
            var list = ReadLists<InventoryModel>(Dao.ListResult(null, template));
            // FactoryName is compared exactly, so the names passed in must match the base names
            // stored in the files.
            if (factories.NotEmpty()) list = list.FindAll(x => factories.Contains(x.FactoryName));
            return list;
        }

        /// <summary>成品库龄：各基地最新结果中的库龄，factories 为空时不筛选基地。</summary>
        public List<CPKLFXRBB> QueryProductStockTimeReprt(string template, List<string> factories)
        {
            var list = ReadLists<CPKLFXRBB>(Dao.ListResult(null, template));
            if (factories.NotEmpty()) list = list.FindAll(x => factories.Contains(x.factoryname));
            return list;
        }

        /// <summary>成品库龄历史：dates 的首末两天之间每天的最新结果，每行带所属日期。</summary>
        public List<CPKLFXRBBHistory> QueryProductStockHistoryReprt(string template, List<string> factories, List<DateTime> dates)
        {
            var list = new List<CPKLFXRBBHistory>();
            if (dates == null || dates.Count < 1) return list;
            // Only the earliest and latest entries of dates are used; the days between them need
            // not be listed.
            foreach (var result in Dao.ListResultByDateRange(dates.Min().Date, dates.Max().Date, template))
            {
                var rows = Read<List<CPKLFXRBBHistory>>(result);
                if (rows == null) continue;
                // The label comes from the result's time node, so every row from one file gets the
                // same yyyy-MM-dd date.
                var date = new DateTime((int)result.Year, (int)result.Month, (int)result.Day).ToString("yyyy-MM-dd");
                foreach (var row in rows)
                {
                    if (row == null || (factories.NotEmpty() && !factories.Contains(row.factoryname))) continue;
                    row.dateBelong = date;
                    list.Add(row);
                }
            }
            return list;
        }

        /// <summary>
        /// 设备利用率：最近 8 天中每类设备每天的利用率（运行时间占运行、空闲、停机、故障与保养时间之和的百分比），
        /// 以及最新一天与 7 天前相比的变化。
        /// </summary>
        public EquimentUseRatioResponseM QueryEquimentUseRatioData(string factory)
        {
            string newestDate = null;
            var rows = Dao.QueryEquimentUseRatioData(factory, ref newestDate);
            var response = new EquimentUseRatioResponseM { Factory = factory };
            // The yyyy-MM-dd day strings sort in calendar order, so the last column is the newest
            // day.
            var types = rows.Select(x => x.equType).Where(x => x.NotEmpty()).Distinct().OrderBy(x => x).ToArray();
            // A row whose starttime cannot be parsed gets a null day and matches no column, so it
            // counts toward no cell.
            var dates = rows.Select(x => DayOf(x.starttime)).Where(x => x.NotEmpty()).Distinct().OrderBy(x => x).ToArray();
            response.EquTyps = types;
            response.XDates = dates;
            response.YDatas = new decimal[types.Length, dates.Length];
            response.CurrentRatio = new string[types.Length];
            response.LastRatio = new string[types.Length];
            response.DifferenceRatio = new string[types.Length];
            for (var t = 0; t < types.Length; t++)
            {
                for (var d = 0; d < dates.Length; d++)
                {
                    var day = rows.Where(x => x.equType == types[t] && DayOf(x.starttime) == dates[d]).ToArray();
                    decimal run = day.Sum(x => x.runTime);
                    decimal total = run + day.Sum(x => x.idleTime + x.stopTime + x.downTime + x.pmTime);
                    // Example: run 6 with idle 2, stop 1, down 0 and pm 1 gives a total of 10 and
                    // a ratio of 60.00. A day with no time at all gets 0 instead of dividing by
                    // zero.
                    response.YDatas[t, d] = total == 0 ? 0 : Math.Round(run * 100 / total, 2);
                }
                // With no days, the three string arrays keep their null entries.
                if (dates.Length < 1) continue;
                var current = response.YDatas[t, dates.Length - 1];
                // Index Length-8 is seven columns before the newest one. Columns are only the days
                // that had rows, so a gap in the data reaches further back in time. With fewer
                // than eight days, the baseline is 0.
                var last = dates.Length > 7 ? response.YDatas[t, dates.Length - 8] : 0;
                response.CurrentRatio[t] = current + "%";
                response.LastRatio[t] = last + "%";
                // This is a relative change: a current value of 60 against a baseline of 50 gives
                // 10 × 100 / 50 = 20%. A zero baseline shows "-".
                response.DifferenceRatio[t] = last == 0 ? "-" : Math.Round((current - last) * 100 / last, 2) + "%";
            }
            return response;
        }

        /// <summary>
        /// Parsing uses the current culture; an unparsable time gives null.
        /// </summary>
        static string DayOf(string time) => DateTime.TryParse(time, out var value) ? value.ToString("yyyy-MM-dd") : null;

        List<(string Date, InventoryModel Row)> InventoryByDay(List<DateTime> dates)
        {
            // Without dates, the window covers the seven days ending today, from today minus 6 to
            // today inclusive.
            var end = dates != null && dates.Count > 0 ? dates.Max().Date : DateTime.Today;
            var begin = dates != null && dates.Count > 0 ? dates.Min().Date : end.AddDays(-6);
            var list = new List<(string, InventoryModel)>();
            // The inventory template is always read by this fixed name.
            foreach (var result in Dao.ListResultByDateRange(begin, end, "库存（时点）表"))
            {
                var rows = Read<List<InventoryModel>>(result);
                if (rows == null) continue;
                var date = new DateTime((int)result.Year, (int)result.Month, (int)result.Day).ToString("yyyy-MM-dd");
                list.AddRange(rows.Where(x => x != null).Select(x => (date, x)));
            }
            return list;
        }

        /// <summary>成品库存看板：各基地每天的库存块数与 MW（取自每天最新的库存（时点）结果，dates 缺省为最近 7 天）。</summary>
        public InventoryOfFinishedResponseM InventoryOfFinishedProductsDashboard(List<DateTime> dates)
        {
            var rows = InventoryByDay(dates);
            var names = rows.Select(x => x.Row.FactoryName).Distinct().OrderBy(x => x).ToArray();
            var days = rows.Select(x => x.Date).Distinct().OrderBy(x => x).ToArray();
            return new InventoryOfFinishedResponseM
            {
                Aliase = names,
                Dates = days,
                Inventory = names.Select(n => days.Select(d => rows.Where(x => x.Row.FactoryName == n && x.Date == d).Sum(x => x.Row.Quantity)).ToArray()).ToArray(),
                Mws = names.Select(n => days.Select(d => rows.Where(x => x.Row.FactoryName == n && x.Date == d).Sum(x => x.Row.Megawatt)).ToArray()).ToArray(),
            };
        }

        /// <summary>单个基地的成品库存看板；factory 为厂区的主键或聚合标记。</summary>
        public InventoryOfFinishedSingleResponseM InventoryOfFinishedProductsDashboard(string factory, List<DateTime> dates)
        {
            // When no factory record matches, the argument itself is used as both alias and
            // profile.
            var record = new Poly.Service(Source).ListFactory().Select(factory).FirstOrDefault();
            var alias = record?.Alias ?? factory;
            // The alias must equal the FactoryName written in the inventory files for any rows to
            // match.
            var rows = InventoryByDay(dates).FindAll(x => x.Row.FactoryName == alias);
            // Days come only from this base's rows, so days without its data are left out rather
            // than shown as zero.
            var days = rows.Select(x => x.Date).Distinct().OrderBy(x => x).ToArray();
            return new InventoryOfFinishedSingleResponseM
            {
                Profile = record?.Profile ?? factory,
                Aliase = alias,
                Dates = days,
                Inventory = days.Select(d => rows.Where(x => x.Date == d).Sum(x => x.Row.Quantity)).ToArray(),
                Mws = days.Select(d => rows.Where(x => x.Date == d).Sum(x => x.Row.Megawatt)).ToArray(),
            };
        }

        #endregion

    }

    /// <summary>基地的成品库存（库存（时点）表的一行）。</summary>
    [Serializable]
    public class InventoryModel
    {
        public string FactoryName { get; set; }

        public string QueryDate { get; set; }

        public string CustomerName { get; set; }

        public string ProductCode { get; set; }

        public string ProdectDesc { get; set; }

        public string FinalGrade { get; set; }

        public string CrysTypeDesc { get; set; }

        /// <summary>
        /// Summed per base and day into the dashboard's inventory counts; Megawatt is summed the
        /// same way into the MW series.
        /// </summary>
        public long Quantity { get; set; }

        public decimal Megawatt { get; set; }

        public string WoType { get; set; }
    }

}
