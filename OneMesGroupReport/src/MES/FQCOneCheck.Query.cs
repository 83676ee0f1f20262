/*
 * Computes, per factory and period, the FQC first-pass rate: it counts modules whose first visit
 * to an N55 workstation falls in the period, and counts one good when none of its defects carries
 * process N55, either directly or through its workstation.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Report.MES
{
    public partial class FQC一次检
    {
        string Standard() => this.Standard<Condition, QualityQuery.RateRow>(x => x.Profile, (db, x, f) => Standard(db, x, f.Alias));

        /// <summary>
        /// 季度内各月、周与最近七天的 FQC 一次检合格率：过 FQC 站点的组件中，FQC 没有记下不良的比例。
        /// FQC 的工序代码取 N55：在制品报表（_____.4.cs）把工序代码末两位 55 记为 FQC，不良明细报表（______.2.cs）按 N55 取检验站点的不良。
        /// </summary>
        static List<QualityQuery.RateRow> Standard(IDbClient mesMain, Condition condition, string factoryAlias)
        {
            var a = new S { year = DateTime.Now.Year, month = DateTime.Now.Month, start = new List<DateTime>(), end = new List<DateTime>() };
            var season = QualityQuery.Season(condition.season);
            // Quarter 3 gives months 7 to 9; the start and end lists in a become the periods given
            // to Rates.
            CalcWeek(season * 3 - 2, season * 3, ref a);
            // 不良记录的工序（defects.process_code）或其站点的工序为 FQC 时，组件未一次通过。
            var good = @"not exists (select 1 from mes_main.dbo.defects x left join mes_main.dbo.config_workstation xc on xc.wks_id = x.wks_id
    where x.serial_nbr = m.serial_nbr and (x.process_code = @process or xc.process_code = @process))";
            // Rates binds @process to N55, which the good subquery reuses.
            return QualityQuery.Rates(mesMain, factoryAlias, a.start, a.end, condition.AreaCode, "N55", good);
        }
    }
}
