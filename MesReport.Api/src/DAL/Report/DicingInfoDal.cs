/*
 * Reads dicing report data from mes_main as typed lists. Every public query goes through the
 * private generic Query, which binds the same four named parameters and runs the SQL through a
 * mesModel source. QueryDicingInfoHS is QueryDicingInfoHS2 with no class type or supplier filter,
 * and QueryDicingInfoHS3 applies the same range and filters to fragment records.
 */
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.Report
{
    /// <summary>
    /// 划片机报表：划片机导入数据与碎片录入，按班次日期区间（含两端）筛选；班次、电池供应商为空时不筛选。
    /// </summary>
    public class DicingInfoDal
    {
        List<T> Query<T>(string sql, string begin, string end, string worktime, string dianchi) where T : class, new()
        {
            // Nulls become '' so that the SQL's @worktime = '' and @dianchi = '' tests turn those
            // filters off. All four parameters are bound on every call.
            var parameters = new Dictionary<string, object> { { "@begin", begin ?? "" }, { "@end", end ?? "" }, { "@worktime", worktime ?? "" }, { "@dianchi", dianchi ?? "" } };
            using (var db = new mesModel())
            {
                return db.UseSource(source => source.Query<T>(sql, parameters)).ToList();
            }
        }

        /// <summary>查导入数据：区间内有效的划片机导入数据。</summary>
        public List<DicingInfoInput> QueryDicingInfoHS(string begin, string end)
        {
            // Passing null for both filters binds them as '', so every class type and supplier is
            // included.
            return QueryDicingInfoHS2(begin, end, null, null);
        }

        /// <summary>划片机报表数据：按班次（class_type）与电池供应商筛选的划片机导入数据。</summary>
        public List<DicingInfoInput> QueryDicingInfoHS2(string begin, string end, string worktime, string dianchi)
        {
            // Only rows with _flag '1' count, and both shift_date bounds are inclusive.
            return Query<DicingInfoInput>(@"select * from mes_main.dbo.dicing_info_input
where _flag = '1' and shift_date >= @begin and shift_date <= @end
    and (@worktime = '' or class_type = @worktime) and (@dianchi = '' or cell_supplier = @dianchi)
order by shift_date, wks_id", begin, end, worktime, dianchi);
        }

        /// <summary>划片机报表的碎片录入：同样的区间、班次与电池供应商。</summary>
        public List<DefectFragmentImport> QueryDicingInfoHS3(string begin, string end, string worktime, string dianchi)
        {
            return Query<DefectFragmentImport>(@"select * from mes_main.dbo.defect_fragment_import
where ShiftDate >= @begin and ShiftDate <= @end
    and (@worktime = '' or ShiftType = @worktime) and (@dianchi = '' or cellsupplier = @dianchi)
order by ShiftDate, WksId", begin, end, worktime, dianchi);
        }
    }
}
