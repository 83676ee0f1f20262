/*
 * Capacity report that counts serials per visit date, area, line, shift and process, taking for
 * each serial the lowest-aiid history row within the window among QEL, HEL, M45 and P100. Standard
 * hands the generic runner a profile selector and a callback into Standard(db, condition), which
 * builds the filters, runs the SQL and throws SqlException on failure. The time, area-code,
 * line-id and shift filters are each optional.
 */
using System;
using System.Linq;
using C = One.MesGroup.Report.MES.生产部产能表.Condition;
using Apewer;
using Apewer.Source;
using One.MesGroup.Poly;

namespace One.MesGroup.Report.MES
{
    [Template("生产部产能表", "/report/mes/lp/ProductionDepartmentCapacity")]
    public sealed partial class 生产部产能表 : TemplateBase
    {
        public sealed class Condition
        {
            public string Profile { get; set; }
            public string BeginTime { get; set; }
            public string EndTime { get; set; }
            public string AreaCodes { get; set; }
            public string LineIds { get; set; }
            public string Shifts { get; set; }
        }

        public class Row
        {
            public string factory_alias { get; set; }
            public string strdate { get; set; }
            public string wks_visit_date { get; set; }
            public string area { get; set; }
            public string line { get; set; }
            public string wks_desc { get; set; }
            public string shift { get; set; }
            public string process_code { get; set; }

            public string process_name { get; set; }
            public string unit { get; set; }
            public string totalnum { get; set; }
        }

        public override bool Available()
        {
            return true;
        }
        public override string Execute()
        {
            return Standard();
        }

        /// <summary>
        /// The callback ignores its third argument and passes only the client and the parsed
        /// condition.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x));

        Row[] Standard(IDbClient mesMain, C condition)
        {
            var appendWhere = "";

            // appendWhere goes inside the dedup subquery and Where onto the outer joined tables;
            // keeping them apart decides which history row each serial keeps.
            var Where = "";


            if (!string.IsNullOrEmpty(condition.BeginTime))
            {
                Apewer.Class<DateTime> v1 = ClockUtility.Parse(condition.BeginTime);
                if (v1 == null)
                {
                    throw new Exception("时间格式转化失败");
                }
                // Because the time bound is applied before MIN(aiid), a serial's kept row is its
                // earliest one inside the window, not its earliest overall.
                appendWhere += $" and  el_hist.wks_visit_date >='{v1.Sql()}'  ";
            }
            if (!string.IsNullOrEmpty(condition.EndTime))
            {
                Apewer.Class<DateTime> v2 = ClockUtility.Parse(condition.EndTime);
                if (v2 == null)
                {
                    throw new Exception("时间格式转化失败");
                }
                appendWhere += $"  and  el_hist.wks_visit_date <='{v2.Sql()}'  ";
            }

            if (!string.IsNullOrEmpty(condition.AreaCodes))
            {
                // Each split value has its quotes doubled and is wrapped in quotes, so values A1
                // and B2 become IN ('A1','B2').
                Where += $" and station.area_code  IN ('{string.Join("','", condition.AreaCodes.SplitValues().Select(x => x.Replace("'", "''")))}')";
            }
            if (!string.IsNullOrEmpty(condition.LineIds))
            {
                Where += $" and station.line_id  IN ('{string.Join("','", condition.LineIds.SplitValues().Select(x => x.Replace("'", "''")))}')";
            }
            if (!string.IsNullOrEmpty(condition.Shifts))
            {
                // The shift filter matches the operator's shift_code from the user table, not the
                // time of the pass.
                Where += $" and shift.shift_type  IN ('{string.Join("','", condition.Shifts.SplitValues().Select(x => x.Replace("'", "''")))}')";
            }

            // CONVERT style 23 turns the visit time into yyyy-mm-dd text for daily grouping.
            // Grouping also by line_id keeps two lines with the same description apart, and rows
            // come out newest date first.
            string cmdtext = $@"
                    select
        elh.strdate--过站日期
		,areas.descriptions as area --车间
		,line.descriptions as line --产线
		 ,shift.descriptions as shift --班次
		 ,elh.process_code--工序
		 ,'件' as unit --单位
		  ,COUNT(elh.serial_nbr) as totalnum --产量

          from(select  CONVERT(varchar(100),b.wks_visit_date,23) as strdate, b.* from(select  MIN(aiid) as id, serial_nbr from mes_level2_iface.dbo.el_hist
                       WHERE 1=1  {appendWhere}    and process_code in ('QEL', 'HEL', 'M45', 'P100')
                      GROUP BY serial_nbr) a LEFT JOIN mes_level2_iface.dbo.el_hist b on a.id = b.aiid) elh
                      left join mes_main.dbo.assembly_status ass    on ass.serial_nbr = elh.serial_nbr-- 生码表 过站表去重
                      left join mes_main.dbo.config_workstation station on station.wks_id = elh.wks_id--机台名称
                      left Join mes_main.dbo.df_lines line on station.line_id = line.line_id  and line.active_flag = 1 --线别
                      left join mes_main.dbo.df_areas areas on areas.area_code = station.area_code  and areas.active_flag = 1 --车间
											left join mes_auth.dbo.df_user userinfo on userinfo.username=elh.operator --人员
											left join mes_main.dbo.df_shift_type shift on shift.shift_type=userinfo.shift_code --班次
          where 1=1  {Where}  
					GROUP BY  elh.strdate
		,areas.descriptions
		,line.descriptions
		 ,shift.descriptions
		 ,elh.process_code
		 ,line.line_id
		 ORDER BY elh.strdate desc,areas.descriptions,line.line_id,shift.descriptions
";

            using (IQuery query = mesMain.Query(cmdtext))
            {
                //false说明查询失败。
                if (!query.Success)
                {
                    throw new SqlException(query);
                }

                return query.Fill<Row>();
            }
        }

        /// <summary>
        /// Classifies a time of day: from 08:30 up to but not including 20:30 is 白班, and everything
        /// else, including times after midnight, is 晚班, so 20:30 itself gives 晚班.
        /// </summary>
        string GetClassShift(string date)
        {
            string firstShift = "08:30"; //设置白班时间
            string nightShift = "20:30"; //设置晚班时间
            // DateTime.Parse of a time-only string attaches today's date, but only TimeOfDay is
            // kept, so the date part does not matter.
            TimeSpan rightTime1 = DateTime.Parse(firstShift).TimeOfDay; //白班时间
            TimeSpan rightTime2 = DateTime.Parse(nightShift).TimeOfDay; //夜班时间
            // Convert.ToDateTime returns DateTime.MinValue for null, which is midnight and so 晚班;
            // unparseable text throws FormatException.
            DateTime times = Convert.ToDateTime(date);
            TimeSpan createTime = times.TimeOfDay; //获取传过来时间
            if (createTime >= rightTime1 && createTime < rightTime2)
            {
                return "白班";
            }
            return "晚班";
        }

    }
}
