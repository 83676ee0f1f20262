/*
 * Builds and runs report queries on module traces. Four work-in-progress detail queries share one
 * column list, one filter builder and one join block, and differ only in source table, time
 * column, workstation column, process label and operator column. The other queries cover
 * quality-defect distribution, station capacity and repair detail. Filters and their parameter
 * values collect together in one dictionary, so that same dictionary must go with the SQL to the
 * query. Every query is materialized with ToList inside its using block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using One.MesReport;
using One.MesReport.Web;
using Warehouse.WebApi.Model;

namespace Warehouse.DAL.Report
{
    public partial class ProductionReportDal
    {
        #region 在制品过站明细

        /// <summary>
        /// 过站明细的条件：时间、车间、班次、线别、班组（操作员的班组）、工位、等级、工单、订单与组件（每行一个）。
        /// </summary>
        static string DetailWhere(Dictionary<string, object> ps, MakingProductModel model, string time, string wks)
        {
            // time and wks name the caller's own timestamp and workstation columns, so the same
            // filters apply to visits, IV, EL and pallets. SerialNum is split on CR, LF and comma,
            // so for example "S1,S2" gives S1 and S2.
            return ps.And(time, ">=", "bt", model.BeginTime) + ps.And(time, "<=", "et", model.EndTime) + ps.And("c.area_code", "=", "area", model.AreaCode)
                + ps.And("st.shift_type", "=", "shift", model.ShiftType) + ps.And("c.line_id", "=", "line", model.Line) + ps.And("u.shift_code", "=", "class", model.ClassShift)
                + ps.And(wks, "=", "wks", model.WksId) + ps.And("s.final_grade", "=", "grade", model.Grade) + ps.AndIn("s.workorder", "wo", model.WorkOrder)
                + ps.And("w.sale_order", "=", "so", model.OrderCode) + ps.AndIn("s.serial_nbr", "sn", (model.SerialNum ?? "").Split(new[] { '\r', '\n', ',' }));
        }

        /// <summary>
        /// The select list is shared by all detail queries so that each one maps onto ResponseData
        /// the same way. process is the fallback expression for ProcessName when df_processes has
        /// no match. Style 120 formats the visit time as yyyy-mm-dd hh:mi:ss. Eldef, Wgdef,
        /// OtherUser and LaminatorPosition are always empty.
        /// </summary>
        static string DetailColumns(string wks, string time, string process, string op) => @"select " + wks + @" as WksId, isnull(c.wks_desc, '') as WksName, isnull(a.descriptions, '') as AreaName, isnull(dp.descriptions, " + process + @") as ProcessName,
  isnull(st.descriptions, '') as ShiftName, isnull(s.exterior_grade, '') as ExteriorGrade, isnull(s.el_grade, '') as ElGrade, isnull(s.final_grade, '') as FinalGrade,
  isnull(s.current_grade, '') as CurrentGrade, isnull(s.power_grade, '') as PowerGrade, '' as Eldef, '' as Wgdef, isnull(u.shift_code, '') as ClassName, isnull(s.workorder, '') as WorkOrder,
  isnull(w.product_code, '') as ProductCode, isnull(w.sale_order, '') as OrderCode, s.serial_nbr as SerialNbr, isnull(" + op + @", '') as Operator, isnull(u.nickname, '') as OperatorName,
  isnull(s.serial_status, '') as StatusName, '' as OtherUser, convert(varchar(100), " + time + @", 120) as VisitData, '' as LaminatorPosition,
  isnull(c.line_id, '') as CELLLINECODE, isnull(l.descriptions, '') as CELLLINENAME, isnull(dp.descriptions, " + process + @") as PROCESSNAME";

        /// <summary>
        /// These joins assume the caller has already aliased its source as x (with serial_nbr) and
        /// joined config_workstation as c, since they reference both.
        /// </summary>
        const string DetailJoins = @"
left join mes_main.dbo.assembly_status s on s.serial_nbr = x.serial_nbr
left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
left join mes_main.dbo.df_areas a on a.area_code = c.area_code
left join mes_main.dbo.df_lines l on l.line_id = c.line_id and l.area_code = c.area_code
left join mes_main.dbo.df_processes dp on dp.process_code = c.process_code";

        static List<ResponseData> Details(string sql, Dictionary<string, object> ps)
        {
            // ToList runs inside the using block so that the rows are read before the model is
            // disposed.
            using (mesModel m = new mesModel())
            {
                return m.UseSource(source => source.Query<ResponseData>(sql, ps)).ToList();
            }
        }

        /// <summary>过站明细：在该工序（ProcessCode 为空时不限）站点的过站记录。</summary>
        public List<ResponseData> GetMakingProductReportDetail(MakingProductModel model)
        {
            var ps = new Dictionary<string, object>();
            // ProcessCode is filtered on the workstation's configured process, after the shared
            // filters and in the same parameter dictionary.
            var sql = DetailColumns("x.wks_id", "x.wks_visit_date", "c.process_code", "x.operator") + @"
from mes_main.dbo.trace_workstation_visit x
left join mes_main.dbo.config_workstation c on c.wks_id = x.wks_id
left join mes_main.dbo.df_shift_type st on st.shift_type = x.shift_type
left join mes_auth.dbo.df_user u on u.username = x.operator" + DetailJoins + @"
where 1=1" + DetailWhere(ps, model, "x.wks_visit_date", "x.wks_id") + ps.And("c.process_code", "=", "process", model.ProcessCode) + @"
order by x.wks_visit_date";
            return Details(sql, ps);
        }

        /// <summary>过站明细（valbenex）：同 GetMakingProductReportDetail。</summary>
        public List<ResponseData> GetMakingProductReportDetailZR(MakingProductModel model) => GetMakingProductReportDetail(model);

        /// <summary>过站明细（乐能）：同 GetMakingProductReportDetail。</summary>
        public List<ResponseData> GetMakingProductReportDetailLn(MakingProductModel model) => GetMakingProductReportDetail(model);

        /// <summary>IV 测试明细。</summary>
        public List<ResponseData> GetIvReportDetail(MakingProductModel model)
        {
            var ps = new Dictionary<string, object>();
            // The IV table supplies no process or shift. ProcessName is the literal IV, and st is
            // joined only to df_shift_type rows whose shift_type is null, so ShiftName is empty
            // when no such row exists.
            var sql = DetailColumns("x.wks_id", "x.wks_visit_date", "'IV'", "x.operator") + @"
from mes_level2_iface.dbo.iv x
left join mes_main.dbo.config_workstation c on c.wks_id = x.wks_id
left join mes_main.dbo.df_shift_type st on st.shift_type is null
left join mes_auth.dbo.df_user u on u.username = x.operator" + DetailJoins + @"
where 1=1" + DetailWhere(ps, model, "x.wks_visit_date", "x.wks_id") + @"
order by x.wks_visit_date";
            return Details(sql, ps);
        }

        /// <summary>EL 测试明细：ProcessCode 为 QEL、HEL、MEL、JXH 时只取该工序，为空时取全部。</summary>
        public List<ResponseData> GetElReportDetail(MakingProductModel model)
        {
            var ps = new Dictionary<string, object>();
            // EL rows carry their own process_code, which serves both as the ProcessName fallback
            // and as the column for the ProcessCode filter.
            var sql = DetailColumns("x.wks_id", "x.wks_visit_date", "x.process_code", "x.operator") + @"
from mes_level2_iface.dbo.el x
left join mes_main.dbo.config_workstation c on c.wks_id = x.wks_id
left join mes_main.dbo.df_shift_type st on st.shift_type is null
left join mes_auth.dbo.df_user u on u.username = x.operator" + DetailJoins + @"
where 1=1" + DetailWhere(ps, model, "x.wks_visit_date", "x.wks_id") + ps.And("x.process_code", "=", "process", model.ProcessCode) + @"
order by x.wks_visit_date";
            return Details(sql, ps);
        }

        /// <summary>包装明细：托盘封箱（P100）或入库（P101）的组件。</summary>
        public List<ResponseData> GetPackReportDetail(MakingProductModel model)
        {
            var ps = new Dictionary<string, object>();
            // Only P101 selects the warehousing time and label; any other ProcessCode, empty
            // included, uses pack_date and P100.
            var time = model.ProcessCode == "P101" ? "p.WarehousTime" : "p.pack_date";
            // The pallet is joined to its modules through assembly_status as x, so each module on
            // a pallet becomes one row. The operator is stock_in_operator for both P100 and P101.
            // The where clause starts with time is not null, so pallets without that time are left
            // out.
            var sql = DetailColumns("p.wks_id", time, "'" + (model.ProcessCode == "P101" ? "P101" : "P100") + "'", "p.stock_in_operator") + @"
from mes_main.dbo.pack_pallets p
join mes_main.dbo.assembly_status x on x.pallet_nbr = p.pallet_nbr
left join mes_main.dbo.config_workstation c on c.wks_id = p.wks_id
left join mes_main.dbo.df_shift_type st on st.shift_type = p.shift_type
left join mes_auth.dbo.df_user u on u.username = p.stock_in_operator" + DetailJoins + @"
where " + time + " is not null" + DetailWhere(ps, model, time, "p.wks_id") + @"
order by " + time;
            return Details(sql, ps);
        }

        #endregion

        /// <summary>
        /// 质量不良分布：MesReport.Cron 统计的班次不良记录（mes_report.bad_statistics），其 Json 为各不良类型的数量；按时段、工序类型（Type）、订单、产品与班次筛选。
        /// </summary>
        public List<QualityBad> GetQualityBadShow(QualityRecordModel model)
        {
            // DateTime.Parse throws on a null or unreadable BeginTime or EndTime. Only records
            // whose whole span lies in the range match, since _begin must be at or after begin and
            // _end at or before end.
            var ps = new Dictionary<string, object> { { "@begin", DateTime.Parse(model.BeginTime).Stamp() }, { "@end", DateTime.Parse(model.EndTime).Stamp() } };
            var where = ps.And("_process_type", "=", "type", model.Type) + ps.And("sale_order", "=", "so", model.SaleOrder) + ps.And("product_code", "=", "product", model.ProductCode)
                + ps.And("_shift_type", "=", "shift", model.ShiftType);
            using (var dao = Dao.MesReport())
            {
                return dao.UseSource(source => source.Query<QualityBad>("select _json as Json from bad_statistics where _begin >= @begin and _end <= @end" + where + " order by _begin, line_id", ps)).ToList();
            }
        }

        /// <summary>一条质量不良分布记录的 Json（各不良类型的数量等）。</summary>
        public class QualityBad
        {
            /// <summary>
            /// Holds the raw _json text, which is left for the caller to parse.
            /// </summary>
            public string Json { get; set; }
        }

        /// <summary>
        /// 站点产能：时段内各工位（车间、线别、工序、工位筛选）的过站组件数；StartValue、EndValue 为产量的上下限。
        /// </summary>
        public List<dynamic> GetSiteCapacityReport(SiteCapacityModel model)
        {
            var ps = new Dictionary<string, object>();
            // A non-empty ProcessCode takes precedence over Process; for example, an empty
            // ProcessCode with Process X filters on X.
            var where = ps.And("v.wks_visit_date", ">=", "bt", model.BeginTime) + ps.And("v.wks_visit_date", "<=", "et", model.EndTime) + ps.And("c.area_code", "=", "area", model.WorkShop)
                + ps.And("c.line_id", "=", "line", model.Line) + ps.And("c.process_code", "=", "process", string.IsNullOrEmpty(model.ProcessCode) ? model.Process : model.ProcessCode)
                + ps.And("c.wks_id", "=", "wks", model.WorkStation);
            var having = "";
            // Bounds apply only when they parse as long: StartValue 100 with EndValue abc gives
            // having 1=1 and count >= @min alone. Counts are of distinct serials, so a module
            // passing the same workstation twice counts once.
            if (long.TryParse(model.StartValue, out var min)) { having += " and count(distinct v.serial_nbr) >= @min"; ps["@min"] = min; }
            if (long.TryParse(model.EndValue, out var max)) { having += " and count(distinct v.serial_nbr) <= @max"; ps["@max"] = max; }
            var sql = @"select isnull(a.descriptions, '') as areaName, isnull(dp.descriptions, '') as descriptions, c.wks_id, isnull(c.wks_desc, '') as wks_desc, count(distinct v.serial_nbr) as qty
from mes_main.dbo.trace_workstation_visit v
join mes_main.dbo.config_workstation c on c.wks_id = v.wks_id
left join mes_main.dbo.df_areas a on a.area_code = c.area_code
left join mes_main.dbo.df_processes dp on dp.process_code = c.process_code
where 1=1" + where + @"
group by a.descriptions, dp.descriptions, c.wks_id, c.wks_desc
having 1=1" + having + @"
order by a.descriptions, dp.descriptions, c.wks_id";
            using (mesModel m = new mesModel())
            {
                return m.DynamicListFromSql(sql, ps).ToList();
            }
        }

        /// <summary>维修明细（valbenex）：不良与返修记录，按时段、订单、工单与组件（每行一个）筛选。</summary>
        public List<dynamic> getRepairDetailZR(RepairDetailModel model) => RepairDetail(model);

        /// <summary>维修明细：同 getRepairDetailZR。</summary>
        public List<dynamic> getRepairDetailQW(RepairDetailModel model) => RepairDetail(model);

        static List<dynamic> RepairDetail(RepairDetailModel model)
        {
            // Serials are split on CR, LF and comma with empty entries dropped, their quotes
            // doubled, and then joined into a quoted list. A'1 and B2 on two lines give
            // 'A''1','B2', and no serials give ''. WorkOrder is unquoted into a list, and the
            // remaining filters pass null.
            var sql = new SelvaNor.DAL.ReportDal().RepairNewSql(model.BeginTime, model.EndTime, model.SaleOrder, SqlParameters.Unquote(model.WorkOrder), null, null, null,
                "'" + string.Join("','", (model.Serials ?? "").Replace("'", "''").Split(new[] { '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries)) + "'", null);
            using (mesModel m = new mesModel())
            {
                return m.DynamicListFromSql(sql).ToList();
            }
        }
    }
}
