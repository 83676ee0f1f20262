/*
 * Computes, per factory, the A-grade rate of modules whose first N60 visit falls in each period
 * that CalcWeek builds from the chosen quarter.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Report.MES
{
    public partial class A级良率报表
    {
        string Standard() => this.Standard<Condition, QualityQuery.RateRow>(x => x.Profile, (db, x, f) => Standard(db, x, f.Alias));

        /// <summary>季度内各月、周与最近七天的 A 级良率：全检（N60）组件中最终等级为 A 的比例。</summary>
        static List<QualityQuery.RateRow> Standard(IDbClient mesMain, Condition condition, string factoryAlias)
        {
            var a = new WeekRanges { year = DateTime.Now.Year, month = DateTime.Now.Month, start = new List<DateTime>(), end = new List<DateTime>() };
            var season = QualityQuery.Season(condition.season);
            // The quarter becomes its first and last month, e.g. season 2 gives months 4 to 6;
            // CalcWeek gets a by ref, and the start and end lists left in it go to Rates as paired
            // bounds.
            CalcWeek(season * 3 - 2, season * 3, ref a);
            // A级：final_grade 为 'A'。
            return QualityQuery.Rates(mesMain, factoryAlias, a.start, a.end, condition.AreaCode, "N60", "s.final_grade in ('A')");
        }
    }
}
