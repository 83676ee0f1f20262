/*
 * Builds the S-grade defect list: QualityQuery.Defects gets the condition's time and area, station
 * N60, and a filter keeping every grade but S, nulls included.
 */
using Apewer.Source;

namespace One.MesGroup.Report.MES
{
    public partial class S级不良明细报表
    {
        /// <summary>
        /// Only the factory alias reaches the static query.
        /// </summary>
        string Standard() => this.Standard<Condition, QualityQuery.DefectRow>(x => x.Profile, (db, x, f) => Standard(db, x, f.Alias));

        /// <summary>时段内过全检（N60）而最终等级不是 S 的组件，与其不良记录。</summary>
        static QualityQuery.DefectRow[] Standard(IDbClient mesMain, Condition condition, string factoryAlias)
        {
            // S级：final_grade 为 'S'。
            return QualityQuery.Defects(mesMain, factoryAlias, condition.DateTime, condition.AreaCode, "N60", "(s.final_grade is null or s.final_grade not in ('S'))");
        }
    }
}
