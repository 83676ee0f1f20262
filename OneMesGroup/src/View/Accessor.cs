/*
 * Reads dashboard view results and equipment utilization rows through SQL text built by string
 * concatenation, and declares the plain serializable types that report data is shaped into. The
 * view_result queries share one pattern: an inner query groups rows by profile and template
 * (sometimes by day as well) and takes the largest stamp, then a left join back to view_result on
 * those keys fetches the full rows carrying that stamp. Profile and template filters pass through
 * SourceUtility.Escape before being quoted, while the params conditions are appended verbatim as
 * SQL predicates, so callers must pass complete expressions such as "profile = 'x'". The
 * utilization query needs two round trips: the first finds the newest start time, the second reads
 * an eight-day window that ends there.
 */
using System.Collections.Generic;
using Apewer;
using Apewer.Web.Services;
using System;
using One.MesGroup.Report;

namespace One.MesGroup.View
{
    /// <summary>
    /// 数据源访问器。
    /// </summary>
    public class Accessor : AccessorBase
    {
        /// <summary>
        /// 创建 <see cref="Accessor"/>  类实例。
        /// </summary>
        public Accessor() : base() { }

        /// <summary>
        /// 创建 <see cref="Accessor"/> 类实例。
        /// </summary>
        public Accessor(Apewer.Source.IDbClient source) : base(source) { }
        /// <summary>
        /// Returns the file_path of the newest view_result row for each template and profile pair
        /// that passes the filters. If two rows in one pair share the top stamp, the join returns
        /// both paths. This query applies no _flag filter, unlike the ListResult methods.
        /// </summary>
        public List<string> GetFilePathNewst(string template, params string[] conditions)
        {
            List<string> l = new List<string>();
            string s = string.Empty;
            // Empty conditions are skipped. Each kept condition gets a leading "and " and a
            // trailing space so the next fragment can follow it directly; for example {"profile =
            // 'a'", ""} becomes "and profile = 'a' ".
            if (conditions.Length > 0)
            {
                for (int i = 0; i < conditions.Length; i++)
                    if (!conditions[i].IsEmpty())
                        s += "and " + conditions[i] + " ";
            }
            // The template clause is appended last and has no trailing space, which works because
            // nothing is appended after it.
            if (template.NotEmpty())
                s += "and template = '" + Apewer.Source.SourceUtility.Escape(template) + "'";
            string sql = @"SELECT b.file_path from (
                        SELECT template,profile,max(stamp) as stamp from view_result
                        WHERE 1=1 " + s + @"
                        GROUP BY template,profile) a
                        left join view_result b on a.template=b.template and a.profile=b.profile and a.stamp=b.stamp";
            // Each file_path is trimmed before it is added; when no pair matches, the method
            // returns an empty list rather than null.
            var q = Query(sql);
            if (Query(sql).Rows > 0)
                for (int i = 0; i < Query(sql).Rows; i++)
                    l.Add(q.Text(i, "file_path").ToTrim(false));
            return l;
        }

        /// <summary>
        /// 按照时间段查询视图
        /// </summary>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="template">模板名称</param>
        /// <returns></returns>
        public Result[] ListResultByDateRange(DateTime beginTime, DateTime endTime, string template = null, params string[] conditions)
        {
            // Only live rows (_flag = 1) are considered, and the same where text is used inside
            // the grouping subquery.
            string sqlWhere = @"where _flag = 1";

            // 模版
            string templateFilter = Apewer.Source.SourceUtility.Escape(template);
            if (templateFilter.NotEmpty())
            {
                sqlWhere += " and template = '" + templateFilter + "'";
            }

            // The upper bound is endTime plus one day, so an endTime at midnight covers that whole
            // day. SQL between includes both ends, so a row stamped exactly at the following
            // midnight also matches.
            sqlWhere +=
                $" and stamp between {beginTime.Stamp()} and {endTime.AddDays(1).Stamp()}";

            if (conditions.Length > 0)
            {
                for (int i = 0; i < conditions.Length; i++)
                    if (!conditions[i].IsEmpty())
                        sqlWhere += "and " + conditions[i] + " ";
            }

            // Grouping also on year, month and day yields the latest result of each day for every
            // profile and template, not one result per pair. Rows are ordered only by profile and
            // template, so days within a pair come back in no set order.
            string sql =
                $@"select b.*
from (select profile, template, max(stamp) as stamp from view_result {sqlWhere} group by profile, template,[year],[month],[day]) a
left join view_result b on b._flag = 1 and a.profile = b.profile and a.template = b.template and a.stamp = b.stamp
order by b.profile, b.template ";

            return Query<Result>(sql);
        }
        /// <summary>
        /// 查询指定的时间之前的所有整时结果。
        /// </summary>
        /// <param name="year">查询结果截止的年。</param>
        /// <param name="month">查询结果截止的月。</param>
        /// <param name="day">查询结果截止的日。</param>
        /// <param name="hour">查询结果截止的时。</param>
        /// <param name="profile">筛选的配置文件。</param>
        /// <param name="template">筛选的模版。</param>
        public Result[] ListResult(int year, int month, int day, int hour, string profile = null, string template = null)
        {
            // The cutoff is the start of the next hour and the comparison is strict. For hour 14
            // the cutoff is 15:00, so a row stamped 14:59 counts and one stamped 15:00 does not.
            // Out-of-range parts such as hour 24 make the DateTime constructor throw before any
            // query runs.
            long stamp = new DateTime(year, month, day, hour, 0, 0, 0).AddHours(1).Stamp();
            string sqlWhere = $@"where _flag = 1 and stamp < {stamp}";

            // 配置文件
            string profileFilter = Apewer.Source.SourceUtility.Escape(profile);
            // When the escaped profile is empty, no profile filter is added and every profile is
            // grouped.
            if (profileFilter.NotEmpty())
            {
                sqlWhere += " and profile = '" + profileFilter + "'";
            }

            // 模版
            string templateFilter = Apewer.Source.SourceUtility.Escape(template);
            if (templateFilter.NotEmpty())
            {
                sqlWhere += " and template = '" + templateFilter + "'";
            }

            // For each profile and template, returns the newest live row stamped before the
            // cutoff. This is the state as of that hour, even if the row was written days earlier.
            string sql = $@"
select b.*
from (select profile, template, max(stamp) as stamp from view_result {sqlWhere} group by profile, template) a
left join view_result b on b._flag = 1 and a.profile = b.profile and a.template = b.template and a.stamp = b.stamp
order by b.profile, b.template
";

            return Query<Result>(sql);
        }

        /// <summary>
        /// 查询指定日期。
        /// </summary>
        /// <param name="year">查询结果截止的年。</param>
        /// <param name="month">查询结果截止的月。</param>
        /// <param name="day">查询结果截止的日。</param>
        /// <param name="profile">筛选的配置文件。</param>
        /// <param name="template">筛选的模版。</param>
        public Result[] ListResult(int year, int month, int day, string profile = null, string template = null)
        {
            // The cutoff is the next midnight, so every result from the requested day counts, and
            // the newest one per profile and template before that midnight is returned.
            long stamp = new DateTime(year, month, day, 0, 0, 0, 0).AddDays(1).Stamp();
            string sqlWhere = $@"where _flag = 1 and stamp < {stamp}";

            // 配置文件
            string profileFilter = Apewer.Source.SourceUtility.Escape(profile);
            if (profileFilter.NotEmpty())
            {
                sqlWhere += " and profile = '" + profileFilter + "'";
            }

            // 模版
            string templateFilter = Apewer.Source.SourceUtility.Escape(template);
            if (templateFilter.NotEmpty())
            {
                sqlWhere += " and template = '" + templateFilter + "'";
            }

            string sql = $@"
select b.*
from (select profile, template, max(stamp) as stamp from view_result {sqlWhere} group by profile, template) a
left join view_result b on b._flag = 1 and a.profile = b.profile and a.template = b.template and a.stamp = b.stamp
order by b.profile, b.template
";

            return Query<Result>(sql);
        }


        /// <summary>
        /// 查询视图。
        /// </summary>
        /// <param name="profile">筛选的配置文件。</param>
        /// <param name="template">筛选的模版。</param>
        public Result[] ListResult(string profile = null, string template = null)
        {
            // Applies no time bound, so this returns the newest live result of each profile and
            // template overall.
            string sqlWhere = $@"where _flag = 1";

            // 配置文件
            string profileFilter = Apewer.Source.SourceUtility.Escape(profile);
            if (profileFilter.NotEmpty())
            {
                sqlWhere += " and profile = '" + profileFilter + "'";
            }

            // 模版
            string templateFilter = Apewer.Source.SourceUtility.Escape(template);
            if (templateFilter.NotEmpty())
            {
                sqlWhere += " and template = '" + templateFilter + "'";
            }

            string sql = $@"
select b.*
from (select profile, template, max(stamp) as stamp from view_result {sqlWhere} group by profile, template) a
left join view_result b on b._flag = 1 and a.profile = b.profile and a.template = b.template and a.stamp = b.stamp
order by b.profile, b.template
";

            return Query<Result>(sql);
        }

        /// <summary>
        /// 获取设备利用率
        /// </summary>
        /// <param name="factory">工厂</param>
        /// <param name="newestDate">最新日期</param>
        /// <returns></returns>
        public Report.EquipmentUtilization[] QueryEquimentUseRatioData(string factory, ref string newestDate)
        {
            // 最新日期
            string sqlDate = @"SELECT ISNULL(MAX(_start_time), '') as newestDate from mes_group.dbo._utilization_kanban " +
                "where _factory='" + Apewer.Source.SourceUtility.Escape(factory) + "' and ISNULL(_equ_type, '') <>'' and _run_time<>0 ";
            // The query keeps only rows with a non-empty equipment type and a non-zero run time.
            // When none match, ISNULL turns the missing maximum into an empty string, which the
            // caller also receives through the ref parameter.
            using (var q = Query(sqlDate))
            {
                newestDate = q.Text(0, "newestDate");
            }
            // With no data, an empty array is returned and the second query is not run.
            if (newestDate.IsEmpty())
            {
                return new EquipmentUtilization[0];
            }
            // DateTime.Parse reads the text with the current culture. The window starts eight days
            // before the newest start time, so a newest value of day 10 08:00 gives a first value
            // of day 2 08:00.
            var newestTime = DateTime.Parse(newestDate);
            newestTime = newestTime.AddDays(-8);
            var firstDate = newestTime.ToString("yyyy-MM-dd HH:mm:ss");

            // Reuses the equipment-type and run-time filters of the first query so the window's
            // end matches the newest row. BETWEEN includes both bounds.
            string sql = @"SELECT * from mes_group.dbo._utilization_kanban 
											where _factory='" + Apewer.Source.SourceUtility.Escape(factory) + "' and _start_time BETWEEN '" + firstDate + "' and '" + newestDate + "' and ISNULL(_equ_type, '') <>'' and _run_time<>0 ";
            return Query<EquipmentUtilization>(sql);
        }
    }
}

namespace One.MesGroup.View
{
    /// <summary>
    /// Holds one stock row: factory, location, product and customer text, then nullable quantities
    /// split across six levels named lv1 to lv6 next to the total stockqty.
    /// </summary>
    [Serializable]
    public class CPKLFXRBB
    {
        public string factorycode { get; set; }
        public string factoryname { get; set; }
        public string location { get; set; }
        public string prd_code { get; set; }
        public string prd_desc { get; set; }
        public string customer { get; set; }
        public string wo_type { get; set; }
        public long? stockqty { get; set; }
        public long? stockqty_lv1 { get; set; }
        public long? stockqty_lv2 { get; set; }
        public long? stockqty_lv3 { get; set; }
        public long? stockqty_lv4 { get; set; }
        public long? stockqty_lv5 { get; set; }
        public long? stockqty_lv6 { get; set; }
    }
    /// <summary>
    /// Adds dateBelong to the stock row, with the inherited fields unchanged.
    /// </summary>
    [Serializable]
    public class CPKLFXRBBHistory: CPKLFXRBB
    {
        public string dateBelong { get; set; }
    }
}

namespace One.MesGroup.View
{
    /// <summary>
    /// Holds one weekly row per factory and area, with its count and a totalMW kept as text.
    /// </summary>
    [Serializable]
    public class MonthData
    {
        public string factoryname { get; set; }
        public string weeknum { get; set; }
        public string area_code { get; set; }
        public string area_desc { get; set; }
        public string totalMW { get; set; }
        public long counts { get; set; }
    }

    /// <summary>
    /// Holds per-order quantities for one customer of a factory; ordercustomData below has the same
    /// counters without the factory and order code.
    /// </summary>
    [Serializable]
    public class customData
    {
        public string factoryname { get; set; }
        public string ord_customer { get; set; }
        public string ord_code { get; set; }
        public long InCount { get; set; }
        public long InCountMW { get; set; }
        public long instock { get; set; }
        public long instockMW1 { get; set; }
        public long delivery { get; set; }
        public long InMW2 { get; set; }
        public long skipOut { get; set; }
        public long warehouse { get; set; }
        public long working { get; set; }


    }

    [Serializable]
    public class viewData
    {
        /// <summary>
        /// Every collection and weekData are created here, so callers can add to them at once. The
        /// week and list members inside factoryWeekData are not created, because that type has no
        /// constructor.
        /// </summary>
        public viewData()
        {
            this.MountData = new List<MonthData>();
            this.CustomData = new List<customData>();
            this.CustomAllData = new List<customData>();
            this.weekData = new factoryWeekData();
        }
        public List<MonthData> MountData { get; set; }
        public factoryWeekData weekData { get; set; }
        public List<customData> CustomData { get; set; }
        public List<customData> CustomAllData { get; set; }
    }

    public class ordercustomData
    {
        public string ord_customer { get; set; }
        public long InCount { get; set; }
        public long InCountMW { get; set; }
        public long instock { get; set; }
        public long instockMW1 { get; set; }
        public long delivery { get; set; }
        public long InMW2 { get; set; }
        public long skipOut { get; set; }
        public long warehouse { get; set; }
        public long working { get; set; }
    }

    /// <summary>
    /// Pairs a key with a list of customer rows; factoryMonthData does the same for month rows.
    /// </summary>
    public class factorycustomData
    {
        public string key { get; set; }
        public List<customData> list { get; set; }

    }

    public class factoryMonthData
    {
        public string key { get; set; }
        public List<MonthData> list { get; set; }
    }

    [Serializable]
    public class factoryWeekData
    {
        public List<string> week { get; set; }
        public List<factoryWeekChild> list { get; set; }

    }

    /// <summary>
    /// Pairs one factory with a list of long values; the outer factoryWeekData keeps the week
    /// labels next to these lists.
    /// </summary>
    [Serializable]
    public class factoryWeekChild
    {
        public string factory { get; set; }
        public List<long> list { get; set; }
    }
}
namespace One.MesGroup.View
{
    /// <summary>
    /// YDatas is a rectangular two-dimensional decimal array. The ratio fields are strings, not
    /// numbers.
    /// </summary>
    [Serializable]
    public class EquimentUseRatioResponseM
    {
        /// <summary>
        /// 工厂
        /// </summary>
        public string Factory { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string[] EquTyps { get; set; }
        /// <summary>
        /// 横坐标
        /// </summary>
        public string[] XDates { get; set; }
        /// <summary>
        /// 利用率数据
        /// </summary>
        public decimal[,] YDatas { get; set; }
        /// <summary>
        /// 本周使用率
        /// </summary>
        public string[] CurrentRatio { get; set; }
        /// <summary>
        /// 上周使用率
        /// </summary>
        public string[] LastRatio { get; set; }
        /// <summary>
        /// 环比增长率
        /// </summary>
        public string[] DifferenceRatio { get; set; }
    }
}
namespace One.MesGroup.View
{
    [Serializable]
    public class InventoryOfFinishedResponseM
    {
        /// <summary>
        /// 网格简称
        /// </summary>
        public string[] Aliase { get; set; }
        /// <summary>
        /// 横坐标
        /// </summary>
        public string[] Dates { get; set; }
        public long[][] Inventory { get; set; }
        public decimal[][] Mws { get; set; }
    }
    /// <summary>
    /// Describes a single grid: it holds one Profile and Aliase and flat Inventory and Mws arrays,
    /// where InventoryOfFinishedResponseM holds arrays of names and arrays of arrays.
    /// </summary>
    [Serializable]
    public class InventoryOfFinishedSingleResponseM
    {
        /// <summary>
        /// 网格规格代码
        /// </summary>
        public string Profile { get; set; }
        /// <summary>
        /// 网格简称
        /// </summary>
        public string Aliase { get; set; }
        /// <summary>
        /// 横坐标
        /// </summary>
        public string[] Dates { get; set; }
        public long[] Inventory { get; set; }
        public decimal[] Mws { get; set; }
    }
}

namespace One.MesGroup.View
{
    /// <summary>
    /// 视图结果项。
    /// </summary>
    [Caption("视图结果项"), Apewer.Source.Table("view_result", "mes_group")]
    public class Result : RecordBase
    {
        /// <summary>
        /// 视图时间节点。
        /// </summary>
        [Caption("视图时间节点：年"), Apewer.Source.Column("year", Apewer.Source.ColumnType.Long, 191)]
        public long Year { get; set; }

        /// <summary>
        /// 视图时间节点。
        /// </summary>
        [Caption("视图时间节点：月"), Apewer.Source.Column("month", Apewer.Source.ColumnType.Long, 191)]
        public long Month { get; set; }

        /// <summary>
        /// 视图时间节点。
        /// </summary>
        [Caption("视图时间节点：日"), Apewer.Source.Column("day", Apewer.Source.ColumnType.Long, 191)]
        public long Day { get; set; }

        /// <summary>
        /// 视图时间节点。
        /// </summary>
        [Caption("视图时间节点：小时"), Apewer.Source.Column("hour", Apewer.Source.ColumnType.Long, 191)]
        public long Hour { get; set; }

        /// <summary>
        /// 视图时间节点。
        /// </summary>
        [Caption("视图时间节点：排序时间戳"), Apewer.Source.Column("stamp", Apewer.Source.ColumnType.Long, 191)]
        public long Stamp { get; set; }

        /// <summary>
        /// 此视图内容所属的配置文件。
        /// </summary>
        [Caption("此视图内容所属的配置文件"), Apewer.Source.Column("profile", Apewer.Source.ColumnType.StringAnsi, 191)]
        public string Profile { get; set; }

        /// <summary>
        /// 用于输出此视图的模版名称。
        /// </summary>
        [Caption("用于输出此视图的模版名称"), Apewer.Source.Column("template", Apewer.Source.ColumnType.StringAnsi, 191)]
        public string Template { get; set; }

        /// <summary>
        /// 所输出视图的保存路径。
        /// </summary>
        [Caption("视图内容在服务器中保存的路径"), Apewer.Source.Column("file_path", Apewer.Source.ColumnType.String, 191)]
        public string FilePath { get; set; }

        /// <summary>
        /// Carries no Column attribute, unlike every other property of this record.
        /// </summary>
        public Apewer.Json Data { get; set; }


    }
}
