/*
 * Exports a station-visit history to TracingDetail.xlsx: the condition becomes one shared where
 * clause, which is applied to up to three history sources chosen by process code, and their union
 * is sorted by visit time and saved. The sources are trace_workstation_visit and the el_hist and
 * iv_hist tables of mes_level2_iface, each joined to workstation descriptions and assembly status
 * for pallet, work order and virtual id. The query runs on the database that Poly.MesSubscribedDB
 * returns for the chosen profile.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Apewer;
using Apewer.Excel.Reflection;

namespace One.MesGroup.Report.MES
{
    /// <summary>
    /// 过站明细。
    /// </summary>
    [Template("过站明细", "/mes/report/tracing-detail")]
	public class 过站明细 : TemplateBase<过站明细.Condition>
	{
		/// <summary>
		/// 过站明细。
		/// </summary>
		public override void Execute(Condition condition)
		{
            ExecuteJALVIRIO(condition); // JALVIRIO 格式。
        }
        private void ExecuteJALVIRIO(Condition condition)
        {
            var and = new List<string>();
            if (condition.Begin.HasValue) and.Add($"t.wks_visit_date >= '{condition.Begin.Sql()}'");
            if (condition.End.HasValue) and.Add($"t.wks_visit_date < '{condition.End.Sql()}'");
            if (condition.Serials.NotEmpty()) and.Add($"t.serial_nbr in ('{condition.Serials.Select(Quote).Join("', '")}')");
            if (condition.Pallets.NotEmpty()) and.Add($"a.pallet_nbr in ('{condition.Pallets.Select(Quote).Join("', '")}')");
            if (condition.Workorders.NotEmpty()) and.Add($"a.workorder in ('{condition.Workorders.Select(Quote).Join("', '")}')");
            // At least one of time range, serials, pallets or work orders must be given; the check
            // comes before the process-code predicate so that a process code alone does not pass
            // it.
            if (and.Count < 1) throw new Exception("未指定能够有效限定查询数量的条件。");
            if (condition.ProcessCode.NotEmpty()) and.Add($"w.process_code = '{Quote(condition.ProcessCode)}'");
            // Every predicate uses the aliases t, w and a, so each template below must define
            // those aliases where wheresql is inserted.
            var wheresql = and.IsEmpty() ? "" : (@"where " + and.Join(" and "));
            // Each template turns the visit date into the fixed 19-character yyyy-mm-dd hh:mi:ss
            // text of style 120, so sorting the union by this text follows time order.
            var EL = $@"
select
    t.serial_nbr, t.wks_id, convert(nvarchar(19), t.wks_visit_date, 120) as wks_visit_date,
    w.wks_desc,
    a.pallet_nbr, a.workorder, a.vid
from trace_workstation_visit t
left join config_workstation w on t.wks_id = w.wks_id
left join assembly_status a on a.serial_nbr = t.serial_nbr
{wheresql}
-- order by t.wks_visit_date
";
            var HEL_QEL = $@"
select
    t.serial_nbr, t.wks_id, convert(nvarchar(19), t.wks_visit_date, 120) as wks_visit_date,
    w.wks_desc,
    a.pallet_nbr, a.workorder, a.vid
from mes_level2_iface.dbo.el_hist t
left join config_workstation w on t.wks_id = w.wks_id
left join assembly_status a on a.serial_nbr = t.serial_nbr
{wheresql}
-- order by t.wks_visit_date
";
 
            // Filtering runs inside a distinct subquery over serial, station and time; workstation
            // and assembly data are then joined again outside it.
            var IV = $@"
select
    t.serial_nbr, t.wks_id, convert(nvarchar(19), t.wks_visit_date, 120) as wks_visit_date,
    w.wks_desc,
    a.pallet_nbr, a.workorder, a.vid
from (
    select distinct
        t.serial_nbr, t.wks_id, t.wks_visit_date
    from mes_level2_iface.dbo.iv_hist t
    left join config_workstation w on t.wks_id = w.wks_id
    left join assembly_status a on a.serial_nbr = t.serial_nbr
    {wheresql}
) t
left join config_workstation w on t.wks_id = w.wks_id
left join assembly_status a on a.serial_nbr = t.serial_nbr
-- order by t.wks_visit_date
";
            var sqlArray = new List<string>();
            // QEL and HEL read only el_hist, IV reads only iv_hist; any other value, including
            // none, queries all three sources. A given process code still filters every chosen
            // source through w.process_code.
            switch (condition.ProcessCode)
            {
                case "QEL":
                case "HEL":
                    sqlArray.Add(HEL_QEL);
                    break;
                case "IV":
                    sqlArray.Add(IV);
                    break;
                default:
                    sqlArray.Add(EL, HEL_QEL, IV);
                    break;
            }
            // With two parts the text is (A) union (B) followed by the order by; union removes
            // duplicate rows from the combined result.
            var sql = "(" + sqlArray.Join(") union (") + ")\r\norder by wks_visit_date";
            Row[] rows = null;
            // The connection is disposed right after the query, before the file is written.
            using (var db = Poly.MesSubscribedDB(condition.Profile)) rows = db.Query<Row>(sql);
            this.SaveFile(rows, $"TracingDetail.xlsx");

        }

        /// <summary>
        /// Doubles apostrophes so each value fits inside a single-quoted SQL literal; null stays
        /// null.
        /// </summary>
        private static string Quote(string value) => value?.Replace("'", "''");

        #region 类型
        /// <summary>
		/// 行。
		/// </summary>
		public sealed class Row
		{
			/// <summary>
			/// 序列号。
			/// </summary>
			[Lang(300039, "序列号"), Width(300)]
			public string serial_nbr { get; set; }
            /// <summary>
            /// 时间。
            /// </summary>
            [Caption("Time"), Width(200)]
            public string wks_visit_date { get; set; }
            /// <summary>
            /// 站点。
            /// </summary>
            [Lang(300112, "站点"), Width(200)]
            public string wks_desc { get; set; }
            /// <summary>
            /// 托盘号。
            /// </summary>
            [Lang(300069, "托盘号"), Width(200)]
            public string pallet_nbr { get; set; }
            /// <summary>
            /// 工单号。
            /// </summary>
            [Lang(300003, "工单号"), Width(200)]
            public string workorder { get; set; }
            /// <summary>
            /// 虚拟ID。
            /// </summary>
            [Caption("Virtual ID"), Width(200)]
            public string vid { get; set; }
        }

		/// <summary>
		/// 条件。
		/// </summary>
		public sealed class Condition
		{
			/// <summary>
			/// 生产基地。
			/// </summary>
			[Lang(300001, "生产基地"), ConditionProfile]
			public string Profile { get; set; }
			/// <summary>
			/// 开始时间。
			/// </summary>
			[Lang(300066, "开始时间")]
			public DateTime? Begin { get; set; }
            /// <summary>
            /// 结束时间。
            /// </summary>
            [Lang(300067, "结束时间")]
            public DateTime? End { get; set; }

            /// <summary>
            /// Compared with w.process_code and also decides which history sources are queried.
            /// </summary>
            [ConditionProcess, Lang(300112, "站点")]
            public string ProcessCode { get; set; }
            /// <summary>
            /// 工单号。
            /// </summary>
            [Lang(300003, "工单号"), ConditionOption("selectwos", "workorder", "workorder")]
            public string[] Workorders { get; set; }
            /// <summary>
            /// 序列号。
            /// </summary>
            [Lang(300039, "序列号")]
            public string[] Serials { get; set; }
            /// <summary>
            /// 托盘号。
            /// </summary>
            [Lang(300069, "托盘号")]
            public string[] Pallets { get; set; }
        }
        #endregion
	}
}
