/*
 * Lists defect records one by one, with line, work order, grades, defect group and type, for
 * defects tied to the QEL, HEL, N40, N55 and N60 process codes. Execute runs Standard for each
 * production base chosen by Profile. Standard builds one shared WHERE from the Condition and then
 * runs the query once per process code. Each pass excludes codes taken by earlier passes, and each
 * row is tagged with the factory alias and a shift from GetClassShift.
 */
using Apewer;
using Apewer.Excel;
using Apewer.Source;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace One.MesGroup.Report.MES
{
    /// <summary>
    /// 不良明细报表
    /// </summary>
    [Template("不良明细报表", "/mes/report/DefectDetail")]
    public partial class 不良明细报表 : TemplateBase
    {
        public override bool Available()
        {
            return true;
        }
        public override string Execute()
        {
            return Standard();
        }

        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x, f.Alias));
        private List<Row> Standard(IDbClient mesMain, Condition condition, string factoryAlias)
        {
            // These codes are queried one pass each, in this order; N55 passes the base WHERE but
            // is queried only when ProcessCode names it.
            var processCodes = new[] { "QEL", "HEL", "N40", "N60"};
            // Either the workstation's process code or the defect's own code must be one of five;
            // later clauses append with " and".
            var where = " where (c.process_code ='QEL' or c.process_code ='HEL' or c.process_code ='N60' or c.process_code ='N40' or c.process_code ='N55' or a.process_code ='QEL' or a.process_code ='HEL' or a.process_code ='N60' or a.process_code ='N40' or a.process_code ='N55' ) ";

            // Empty or ALL keeps the default list; any other value becomes the only pass, with
            // quotes doubled.
            if (condition.ProcessCode.NotEmpty() && condition.ProcessCode.Equals("ALL") == false)
            {
                processCodes = new[] { condition.ProcessCode.Replace("'", "''") };
            }
            if (condition.AreaCodes.NotEmpty())
            {
                where += $" and c.area_code in ('{string.Join("','", condition.AreaCodes.SplitValues().Select(x => x?.Replace("'", "''")))}')";
            }
            if (condition.LineIds.NotEmpty())
            {
                where += $" and c.line_id in ('{string.Join("','", condition.LineIds.SplitValues().Select(x => x?.Replace("'", "''")))}')";
            }
            if (condition.WorkOrders.NotEmpty())
            {
                where += $" and b.workorder in ('{string.Join("','", condition.WorkOrders.SplitValues().Select(x => x?.Replace("'", "''")))}')";
            }
            // Group and type ids must parse as long and other values are dropped, so the values 3,
            // abc and 7 give IN (3,7).
            if (condition.DefectGroup.NotEmpty())
            {
                where += $" and e.defect_group_id IN ({string.Join(",", condition.DefectGroup.SplitValues().Where(x => long.TryParse(x, out _)))})";
            }
            if (condition.DefectType.NotEmpty())
            {
                where += $" and a.defect_type_id IN ({string.Join(",", condition.DefectType.SplitValues().Where(x => long.TryParse(x, out _)))})";
            }
            if (condition.Serials.NotEmpty())// 限制条码，条码界面会用到
            {
                where += $" and  b.serial_nbr in ('{string.Join("','", condition.Serials.SplitValues().Select(x => x?.Replace("'", "''")))}')";
            }
            // Both time bounds are inclusive and go to SQL Server as text with quotes doubled.
            if (condition.BeginTime.NotEmpty())
            {
                where += $" and a.create_date >= '{condition.BeginTime.Replace("'", "''")}'";
            }
            if (condition.EndTime.NotEmpty())
            {
                where += $" and a.create_date <= '{condition.EndTime.Replace("'", "''")}'";

            }
            // There is no grouping: each defect record is one row, so a serial with several
            // defects appears several times. The string ends with the WHERE so each pass can
            // append its own conditions and ORDER BY.
            var sql = @$"select
    f.descriptions line,
    a.serial_nbr,
    b.workorder,
    b.product_code,
    c.wks_desc,
       CONVERT( varchar(100),a.create_date,120) create_date,
    e.defect_group_desc,
    d.defect_type_desc,
    a.defect_position,
    g.descriptions processName,
	--twv.create_date wks_visit_date,
    b.exterior_grade,
	b.el_grade,
	b.final_grade,
	b.serial_status,
    a.remark
    from mes_main.dbo.defects a
    left join mes_main.dbo.assembly_status b on a.serial_nbr = b.serial_nbr
    left join mes_main.dbo.config_workstation c on a.wks_id = c.wks_id
    left join mes_main.dbo.config_defect_type d on a.defect_type_id = d.defect_type_id
    left join mes_main.dbo.config_defect_group e on d.defect_group_id = e.defect_group_id
    left join mes_main.dbo.df_lines f on c.line_id = f.line_id
	left join mes_main.dbo.df_processes g on c.process_code = g.process_code
    {where}";
            List<Row> list = new List<Row>();
            // 循环查询条件有包含的站点

            var seenCodes = new List<string>();
            foreach (var processCode in processCodes)
            {
                // A row matches when either its workstation's process code or the defect's own
                // code equals this one, and neither code was taken by an earlier pass.
                var seenSql = seenCodes.Count == 0 ? "" : $" and isnull(c.process_code,'') not in ('{string.Join("','", seenCodes)}') and isnull(a.process_code,'') not in ('{string.Join("','", seenCodes)}')";
                // The first pass, QEL, excludes nothing. The HEL pass then drops rows whose
                // workstation or defect code is QEL, so an HEL defect at a QEL workstation appears
                // only under QEL. isnull keeps rows with a null code, which NOT IN would otherwise
                // drop. The code is recorded only after its exclusion text is built, so a pass
                // never excludes itself.
                seenCodes.Add(processCode);
                // The list ends up grouped by pass in processCodes order, newest first within each
                // pass.
                var query_sql = sql + $@"  and ( c.process_code = '{processCode}' OR a.process_code='{processCode}' ) {seenSql}
    order by a.create_date desc";
                // Each pass's result is disposed at the end of its iteration; a failed pass throws
                // SqlException, and rows from earlier passes are not returned.
                using var query = mesMain.Query(query_sql);
                if (!query.Success) { throw new SqlException(query); }
                for (var i = 0; i < query.Rows; i++)
                {
                    // Rows with no create_date get an empty shift instead of a parse failure.
                    var ca = query.Text(i, "create_date").IsEmpty() ? "" : GetClassShift(query.Text(i, "create_date"));
                    list.Add(new Row
                    {
                        FactoryAlias = factoryAlias,
                        ShiftType = ca,
                        WorkOrder = query.Text(i, "workorder"),
                        SerialNbr = query.Text(i, "serial_nbr"),
                        DefectGroup = query.Text(i, "defect_group_desc"),
                        DefectType = query.Text(i, "defect_type_desc"),
                        DefectPosition = query.Text(i, "defect_position"),
                        ExGrade = query.Text(i, "exterior_grade"),
                        ElGrade = query.Text(i, "el_grade"),
                        FinaGrade = query.Text(i, "final_grade"),
                        ProductCode = query.Text(i, "product_code"),
                        CreateTime = query.Text(i, "create_date"),
                        WksDesc = query.Text(i, "wks_desc"),
                        Line = query.Text(i, "line"),
                        ProcessName = query.Text(i, "processName"),
                        Remark = query.Text(i, "remark"),
                        SerialStatus = query.Text(i, "serial_status")
                    });
                }
            }
           

            return list;
        }

        /// <summary>
        /// From 08:30 up to but not including 20:30 is 白班 and everything else is 晚班, judged by time
        /// of day only.
        /// </summary>
        private string GetClassShift(string date)
        {
            // 早班的时间范围
            string morningStart = "08:30";
            string morningEnd = "20:30";

            // 将时间字符串转换为 TimeSpan 类型
            TimeSpan morningStartTime = DateTime.Parse(morningStart).TimeOfDay;
            TimeSpan morningEndTime = DateTime.Parse(morningEnd).TimeOfDay;

            // 将输入的时间字符串转换为 DateTime 类型
            DateTime time = Convert.ToDateTime(date);

            // 获取时间部分
            TimeSpan timeOfDay = time.TimeOfDay;

            if (timeOfDay >= morningStartTime && timeOfDay < morningEndTime)
            {
                return "白班";
            }
            else
            {
                return "晚班";
            }
        }

        /// <summary>
        /// Filters read by Standard; the list fields are single strings split by SplitValues.
        /// </summary>
        private sealed class Condition
        {
            /// <summary>
            /// 生产基地
            /// </summary>
            public string Profile { get; set; }
            /// <summary>
            /// 开始时间
            /// </summary>
            public string BeginTime { get; set; }
            public string EndTime { get; set; }
            /// <summary>
            /// 产线
            /// </summary>
            public string AreaCodes { get; set; }
            public string ShiftType { get; set; }
            /// <summary>
            /// 车间
            /// </summary>
            public string LineIds { get; set; }
            public string WorkOrders { get; set; }
            /// <summary>
            /// 序列号
            /// </summary>
            public string Serials { get; set; }
            public string ProcessCode { get; set; }
            public string DefectGroup { get; set; }
            public string DefectType { get; set; }
        }
        /// <summary>
        /// One row per defect record; FactoryAlias and ShiftType are set in code and the rest come
        /// from query columns.
        /// </summary>
        private class Row
        {
            public string FactoryAlias { get; set; }
            public string ShiftType { get; set; }
            public string Line { get; set; }
            public string WorkOrder { get; set; }
            public string ProductCode { get; set; }
            public string SerialNbr { get; set; }
            public string DefectGroup { get; set; }
            public string DefectType { get; set; }
            public string DefectPosition { get; set; }
            public string Remark { get; set; }
            public string ExGrade { get; set; }
            public string ElGrade { get; set; }
            public string FinaGrade { get; set; }
            public string CreateTime { get; set; }
            public string WksDesc { get; set; }
            public string ProcessName { get; set; }
            public string SerialStatus { get; set; }
        }
    }
}
