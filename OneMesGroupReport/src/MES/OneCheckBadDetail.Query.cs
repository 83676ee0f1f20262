/*
 * Lists FQC defects (process N55) of modules whose first N55 visit falls in the chosen range.
 */
using Apewer.Source;

namespace One.MesGroup.Report.MES
{
    public partial class FQC一次检不良明细
    {
        string Standard() => this.Standard<Condition, QualityQuery.DefectRow>(x => x.Profile, (db, x, f) => Standard(db, x, f.Alias));

        /// <summary>时段内过 FQC（N55，见 FQC一次检）站点的组件在 FQC 记下的不良。</summary>
        static QualityQuery.DefectRow[] Standard(IDbClient mesMain, Condition condition, string factoryAlias)
        {
            // Modules without an FQC defect drop out, because the where clause needs a matching
            // defect row.
            return QualityQuery.Defects(mesMain, factoryAlias, condition.DateTime, condition.AreaCode, "N55", "(d.process_code = @process or dc.process_code = @process)");
        }
    }
}
