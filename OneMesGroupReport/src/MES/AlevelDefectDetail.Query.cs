/*
 * Hands QualityQuery.Defects the N60 process and a grade test that also accepts a null final
 * grade, so modules with no assembly_status row are listed too.
 */
using Apewer.Source;

namespace One.MesGroup.Report.MES
{
    public partial class A级不良明细报表
    {
        /// <summary>
        /// The condition's Profile selects the factory, and the third lambda argument's Alias
        /// becomes factory_alias of every row.
        /// </summary>
        string Standard() => this.Standard<Condition, QualityQuery.DefectRow>(x => x.Profile, (db, x, f) => Standard(db, x, f.Alias));

        /// <summary>时段内过全检（N60）而最终等级不是 A 的组件，与其不良记录。</summary>
        static QualityQuery.DefectRow[] Standard(IDbClient mesMain, Condition condition, string factoryAlias)
        {
            // A级：final_grade 为 'A'。
            return QualityQuery.Defects(mesMain, factoryAlias, condition.DateTime, condition.AreaCode, "N60", "(s.final_grade is null or s.final_grade not in ('A'))");
        }
    }
}
