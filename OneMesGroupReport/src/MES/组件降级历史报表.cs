/*
 * Builds the module downgrade history from qc_visit hold records (visit_type H or Record) that
 * have a non-empty uniqueid. Each hold is joined to its RL visit, its defects with their type and
 * group, the configured final grade, the workstation process and the operator nicknames. Filters
 * fall into two groups: serial, create time and work order narrow the inner subquery, while area,
 * line and grade apply to the joined outer result. Rows are mapped in memory and labelled with a
 * shift. An optional shift-type filter then runs in memory against the start and end times stored
 * in df_shift_type.
 */
using System;
using System.Collections.Generic;
using Apewer;
using Apewer.Source;
using One;
using One.Excel;
using One.MesMain;

namespace One.MesGroup.Report.MES
{
    [Template("组件降级历史报表", "/mes/report/Demotion")]
    public partial class 组件降级历史报表 : TemplateBase
    {
        public override bool Available()
        {
            return true;
        }

        public override string Execute()
        {
            return Standard();
        }

        /// <summary>
        /// f.Alias from the shared helper becomes factoryAlias and is copied into every row.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x, f.Alias));

        List<Row> Standard(IDbClient mesMain, Condition condition, string factoryAlias)
        {
            // These fragments go inside the inner subquery, so they can only reference the hold
            // visit (qc) and assembly status (asData).
            List<string> wheres = new List<string>();
            // Only serials are deduplicated; work orders and area codes keep any repeated values.
            var serials = TextUtility.Distinct(Escape(condition.Serials).SplitValues());
            if (serials.NotEmpty()) wheres.Add($" qc.serial_nbr in ('{OneExtensions.Join(serials, "','", false)}') ");
            // A bound is added only when AsDateTime yields a value. Begin is inclusive and end is
            // exclusive, so an end of 2 keeps create dates before 2 but not at 2.
            var beginTime = condition.BeginTime.AsDateTime();
            if (beginTime.HasValue) wheres.Add($" qc.create_date >= '{beginTime.Sql()}' ");
            var endTime = condition.EndTime.AsDateTime();
            if (endTime.HasValue) wheres.Add($" qc.create_date < '{endTime.Sql()}' ");
            var workOrders = Escape(condition.WorkOrders).SplitValues();
            if (workOrders.NotEmpty()) wheres.Add($" asData.workorder in ('{OneExtensions.Join(workOrders, "','", false)}') ");
            // The prefix is " and " because the inner WHERE already has fixed conditions on
            // visit_type and uniqueid.
            var wherequery = wheres.IsEmpty() ? "" : " and " + wheres.Join(" and ");

            // These fragments apply after all joins because they use the cw and grade aliases,
            // which exist only in the outer query, which has no WHERE of its own and therefore
            // takes the " where " prefix.
            var wheredata = new List<string>();
            var areacodes = Escape(condition.AreaCodes).SplitValues();
            if (areacodes.NotEmpty()) wheredata.Add($" cw.area_code in ('{OneExtensions.Join(areacodes, "','", false)}') ");
            var lineIds = Escape(condition.LineIds).SplitValues();
            if (lineIds.NotEmpty()) wheredata.Add($" cw.line_id in ('{OneExtensions.Join(lineIds, "','", false)}') ");
            // Grade is a substring match, so "A" keeps any final_grade that contains A.
            if (condition.Grade.NotEmpty()) wheredata.Add($" grade.final_grade like '%{Escape(condition.Grade)}%' ");
            var wheredata_str = wheredata.IsEmpty() ? "" : " where " + wheredata.Join(" and ");

            // The final-grade lookup uses the RL visit's exterior and EL grades together with the
            // customer, so a hold with no RL visit gets no final_grade. A hold with several
            // defects under the same UniqueId yields one row per defect.
            var sql = $@"
select
    qc.*,
    qcRL.create_date rlTime,
    def.defect_position, def.remark, defGroup.defect_group_desc, defType.defect_type_desc,
    grade.final_grade,
    proce.descriptions processName,
    rlUser.nickname rlName,
    hUser.nickname hName
from (
    select
        qc.create_date hTime,
        qc.original_exterior_grade oexGrade,
        qc.original_el_grade oelGrade,
        qc.exterior_grade exGrade,
        qc.el_grade elGrade,
        qc.serial_nbr,
        qc.wks_id,
        qc.operator,
        qc.uniqueid,
        asData.workorder,
        asData.final_grade finalGrade,
        wo.sale_order,
        wo.customer
    from qc_visit qc
    left join assembly_status asData on qc.serial_nbr = asData.serial_nbr
    left join wo_mfg wo on asData.workorder = wo.workorder
    where qc.visit_type IN ('H', 'Record') and qc.uniqueid is not null and qc.uniqueid <> ''
    {wherequery}
) qc
left join qc_visit qcRL on qc.UniqueId = qcRL.UniqueId and qcRL.visit_type = 'RL'
left join defects def on qc.serial_nbr = def.serial_nbr and qc.UniqueId = def.UniqueId
left join config_defect_type defType on def.defect_type_id = defType.defect_type_id
left join config_defect_group defGroup on defType.defect_group_id = defGroup.defect_group_id
left join config_finalgrade grade on qc.customer = grade.customer and qcRL.exterior_grade = grade.exterior_grade and qcRL.el_grade = grade.el_grade
left join config_workstation cw on qc.wks_id = cw.wks_id
left join df_processes proce on cw.process_code = proce.process_code
left join mes_auth.dbo.df_user rlUser on qcRL.operator = rlUser.username
left join mes_auth.dbo.df_user hUser on qc.operator = hUser.username
{wheredata_str}
";

            var result = new List<Row>();

            using (var query = mesMain.Query(sql))
            {
                if (!query.Success) throw new SqlException(query);
                for (var i = 0; i < query.Rows; i++)
                {
                    // hTime feeds two fields: GetClassShift parses its text for the fixed
                    // day/night label, and QcCreateDate keeps it as a DateTime for the shift
                    // filter below.
                    result.Add(new Row
                    {
                        FactoryAlias = factoryAlias,
                        ShiftType = GetClassShift(query.Text(i, "hTime")),
                        SaleOrder = query.Text(i, "sale_order"),
                        WorkOrder = query.Text(i, "workorder"),
                        OexGrade = query.Text(i, "oexGrade"),
                        OelGrade = query.Text(i, "oelGrade"),
                        ElGrade = query.Text(i, "elGrade"),
                        ExGrade = query.Text(i, "exGrade"),
                        FinalGrade = query.Text(i, "finalGrade"),
                        SerialNbr = query.Text(i, "serial_nbr"),
                        DefectGroup = query.Text(i, "defect_group_desc"),
                        DefectType = query.Text(i, "defect_type_desc"),
                        DefectPosition = query.Text(i, "defect_position"),
                        Grade = query.Text(i, "final_grade"),
                        Remark = query.Text(i, "remark"),
                        RlTime = query.Text(i, "rlTime"),
                        RlName = query.Text(i, "rlName"),
                        HTime = query.Text(i, "hTime"),
                        HName = query.Text(i, "hName"),
                        ProcessName = query.Text(i, "processName"),
                        QcCreateDate = query.DateTime(i, "hTime")?.Value
                    });
                }
            }




            //手动实现：班次筛选
            if (condition.ShiftType.NotEmpty())
            {
                string shiftTime_sql = "select * from df_shift_type where active_flag = 1 and shift_type = '" + Escape(condition.ShiftType) + "'";
                // If no active shift of that type is found, the null check skips the filter and
                // every row is kept.
                var shiftTime = mesMain.Query<df_shift_type>(shiftTime_sql).First();

                if (shiftTime != null)
                {
                    // Start and end times are read as "hour:minute". If either is missing or has
                    // no colon, the filter is skipped and all rows are kept.
                    if (shiftTime.shift_time.NotEmpty() && shiftTime.end_time.NotEmpty())
                    {

                        string[] beginTime_strs = shiftTime.shift_time.Split(':');
                        string[] endTime_strs = shiftTime.end_time.Split(':');

                        if (beginTime_strs.Length > 1 && endTime_strs.Length > 1)
                        {
                            int beginTime_hour = beginTime_strs[0].Int32();
                            int beginTime_min = beginTime_strs[1].Int32();
                            int endTime_hour = endTime_strs[0].Int32();
                            int endTime_min = endTime_strs[1].Int32();

                            // Times are compared in minutes since midnight, e.g. 19:00 is 1140 and
                            // 22:00 is 1320. Equal start and end times fall to the wrap-around
                            // branch, where every timed row passes one of the two tests.
                            List<Row> andResult = new List<Row>(result.Count);
                            //19:00 -> 22:00 连续班次
                            if (beginTime_hour*60 + beginTime_min < endTime_hour*60 + endTime_min)
                            {
                                foreach (var v in result)
                                {
                                    // When a shift filter applies, rows without a QcCreateDate are
                                    // dropped.
                                    if (v.QcCreateDate.HasValue)
                                    {
                                        int vHour = v.QcCreateDate.Value.Hour;
                                        int vMin = v.QcCreateDate.Value.Minute;

                                        //筛选大于19:00 在22:00之前
                                        if (vHour >= beginTime_hour && !(vHour == beginTime_hour && vMin < beginTime_min))
                                        {
                                            if (vHour <= endTime_hour && !(vHour == endTime_hour && vMin >= endTime_min))
                                            {
                                                andResult.Add(v);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //22:00 - > 1:00 不连续班次
                                foreach (var v in result)
                                {
                                    if (v.QcCreateDate.HasValue)
                                    {
                                        int vHour = v.QcCreateDate.Value.Hour;
                                        int vMin = v.QcCreateDate.Value.Minute;

                                        //筛选>= 22:00 或 < 1:00
                                        bool afterBegin = vHour > beginTime_hour || (vHour == beginTime_hour && vMin >= beginTime_min);
                                        // For 22:00–01:00, 23:15 passes afterBegin, 00:30 passes
                                        // beforeEnd, and 12:00 passes neither.
                                        bool beforeEnd = vHour < endTime_hour || (vHour == endTime_hour && vMin < endTime_min);
                                        if (afterBegin || beforeEnd)
                                        {
                                            andResult.Add(v);
                                        }
                                    }
                                }
                            }

                            // The result is replaced only when the shift record had usable times.
                            result = andResult;
                        }
                    }
                }

            }

            return result;
        }
        /// <summary>
        /// The split is fixed and ignores df_shift_type: times from 08:30 up to but not including
        /// 20:30 are "白班", and everything else, such as 20:30 or 03:00, is "晚班".
        /// </summary>
        private string GetClassShift(string date)
        {
            string morningShiftTime = "08:30";
            string nightShiftTime = "20:30";
            var start = DateTime.Parse(morningShiftTime).TimeOfDay; //上班时间
            var end = DateTime.Parse(nightShiftTime).TimeOfDay;  //下班时间
            DateTime dt = Convert.ToDateTime(date);
            var t = dt.TimeOfDay; //记录时间
            if (t >= start && t < end)
                return "白班";
            else
                return "晚班";
        }

        /// <summary>
        /// Null stays null, and each single quote is doubled so the value stays inside its quoted
        /// SQL literal.
        /// </summary>
        static string Escape(string text)
        {
            return text == null ? null : text.Replace("'", "''");
        }

        sealed class Condition
        {
            public string Profile { get; set; }
            public string BeginTime { get; set; }
            public string EndTime { get; set; }
            public string Grade { get; set; }
            public string AreaCodes { get; set; }
            public string LineIds { get; set; }
            public string WorkOrders { get; set; }
            public string ShiftType { get; set; }
            public string Serials { get; set; }
        }

        /// <summary>
        /// FinalGrade is the assembly status grade, while Grade is the configured grade looked up
        /// from the RL visit's grades. HTime holds the same hold time as QcCreateDate, but as text.
        /// </summary>
        class Row
        {
            public string FactoryAlias { get; set; }      //工厂
            public string ShiftType { get; set; }   //转换
            public string SaleOrder { get; set; }
            public string WorkOrder { get; set; }
            public string SerialNbr { get; set; }
            public string DefectGroup { get; set; }
            public string DefectType { get; set; }
            public string DefectPosition { get; set; }
            public string Remark { get; set; }
            public string Grade { get; set; }
            public string RlTime { get; set; }
            public string RlName { get; set; }
            public string HTime { get; set; }
            public string HName { get; set; }
            public string ProcessName { get; set; }

            public string OexGrade { get; set; }
            public string OelGrade { get; set; }
            public string ElGrade { get; set; }
            public string ExGrade { get; set; }
            public string FinalGrade { get; set; }
            //钩回时间
            public DateTime? QcCreateDate { get; set; }
        }
    }
}
