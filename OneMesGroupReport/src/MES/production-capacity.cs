/*
 * Produces a daily output-versus-target table per line and process for a base. One SQL query
 * unions five counting branches, and an outer select filters the result by line and process. A
 * loop converts the result rows and appends a grand-total row. Standard() hands the TemplateBase
 * helper a selector for the profile and a callback; the callback receives the database client and
 * a factory whose alias is stamped on every row. All condition values are text placed into the SQL
 * after Escape doubles their quotes.
 */
using System;
using System.Collections.Generic;
using Apewer;
using Apewer.Source;
using One;
using One.MesGroup;

namespace One.MesGroup.Report.MES
{
    [Template("生产产能报表", "/report/mes/ProductionCapacity")]
    public partial class 生产产能报表 : TemplateBase
    {
        /// <summary>
        /// Filters arrive as text. LineIds and AreaCodes may hold several values that SplitValues
        /// separates. BeginTime and EndTime go into SQL DateTime variables as given.
        /// </summary>
        private sealed class Condition
        {
            public string Profile { get; set; }

            public string AreaCodes { get; set; }

            public string LineIds { get; set; }

            public string ProcessCode { get; set; }

            public string BeginTime { get; set; }

            public string EndTime { get; set; }
        }

        /// <summary>
        /// DifNum is totalNum minus targetNum as computed in SQL, so it is negative when output
        /// falls short of target.
        /// </summary>
        private sealed class Row
        {
            public string FactoryAlias { get; set; }

            public string Line { get; set; }

            public string DateStr { get; set; }

            public string ProcessName { get; set; }

            public long TargetNum { get; set; }

            public long TotalNum { get; set; }

            public long DifNum { get; set; }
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
        /// The callback ignores nothing from f except Alias, which labels every row from that base.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x, f.Alias));

        private List<Row> Standard(IDbClient mesMain, Condition condition, string factoryAlias)
        {
            string conditionStr = string.Empty;
            // The default compares wm.area_code with itself, which holds for every non-null area.
            // With no AreaCodes, the area test therefore drops only visits whose work order has no
            // area or no wo_mfg match, since wm comes from a left join.
            string areas = "(wm.area_code)";

            if (condition.LineIds.NotEmpty())
            {
                // Values are escaped before splitting and each one is then quoted. This filter and
                // processCode apply to the outer fullData result, so they use the branch aliases
                // lineId and processCode.
                conditionStr += " and lineId in ('" + string.Join("','", Escape(condition.LineIds).SplitValues()) + "')";
            }

            if (condition.ProcessCode.NotEmpty())
            {
                conditionStr += " and processCode = '" + Escape(condition.ProcessCode) + "'";
            }

            if (condition.AreaCodes.NotEmpty())
            {
                // Each value from SplitValues becomes a quoted item; for example, the values A1
                // and A2 give ('A1','A2'), which replaces the default list in all five branches.
                areas = "('" + string.Join("','", Escape(condition.AreaCodes).SplitValues()) + "')";
            }

            // Branches: M10, M15 and M45 visits are dated by ClassTime. Other processes, except
            // those three and P100/P101, are dated by visit time. Packing is dated by pallet end
            // time, for pallets whose status is above zero. Front and back EL and IV come from the
            // level-2 interface tables. Each branch counts distinct serials per date, process and
            // line, with begin inclusive and end exclusive on that branch's own time column. UNION
            // drops identical rows across branches. Style 111 gives yyyy/mm/dd text, so dateStr
            // desc sorts the newest day first. A null time concatenates as an empty literal.
            string sql = @"declare @begin DateTime set @begin = '" + Escape(condition.BeginTime) + @"'
declare @end DateTime set @end = '" + Escape(condition.EndTime) + @"'

select lineName,
       dateStr,
	   processName,
	   totalNum,
	   targetNum,
	   totalNum - targetNum difNum
from (
(
-- 过站
select CONVERT(varchar(100), twv.ClassTime, 111) dateStr,
       dp.descriptions processName,
	   dp.process_code processCode,
       dp.Seq seq,
	   dl.line_id lineId,
	   dl.descriptions lineName,
	   COUNT(DISTINCT(twv.serial_nbr)) totalNum,
	   ISNULL(dl.TargetCapacity, 0) targetNum

from mes_main.dbo.trace_workstation_visit twv
	 left join mes_main.dbo.config_workstation cw on twv.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_main.dbo.df_processes dp on cw.process_code = dp.process_code and dp.active_flag = 1
	 left join mes_main.dbo.df_lines dl on dl.line_id = cw.line_id and dl.active_flag = 1
	 left join mes_main.dbo.assembly_status asData on twv.serial_nbr = asData.serial_nbr
	 left join mes_main.dbo.wo_mfg wm on asData.workorder = wm.workorder

where twv.wks_visit_date >= @begin
	  and twv.wks_visit_date < @end
	  and wm.area_code in " + areas + @"
	  and dp.process_code IN ('M10', 'M15', 'M45')
group by CONVERT(varchar(100), twv.ClassTime, 111),
         dp.descriptions,
		 dp.process_code,
		 dp.Seq,
		 dl.line_id,
		 dl.descriptions,
		 dl.TargetCapacity
)
union
(
-- 二号过站
select CONVERT(varchar(100), twv.wks_visit_date, 111) dateStr,
       dp.descriptions processName,
	   dp.process_code processCode,
       dp.Seq seq,
	   dl.line_id lineId,
	   dl.descriptions lineName,
	   COUNT(DISTINCT(twv.serial_nbr)) totalNum,
	   ISNULL(dl.TargetCapacity, 0) targetNum

from mes_main.dbo.trace_workstation_visit twv
	 left join mes_main.dbo.config_workstation cw on twv.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_main.dbo.df_processes dp on cw.process_code = dp.process_code and dp.active_flag = 1
	 left join mes_main.dbo.df_lines dl on dl.line_id = cw.line_id and dl.active_flag = 1
	 left join mes_main.dbo.assembly_status asData on twv.serial_nbr = asData.serial_nbr
	 left join mes_main.dbo.wo_mfg wm on asData.workorder = wm.workorder

where twv.wks_visit_date >= @begin
	  and twv.wks_visit_date < @end
	  and wm.area_code in " + areas + @"
	  and dp.process_code NOT IN ('M10', 'M15', 'M45','P100','P101')
group by CONVERT(varchar(100), twv.wks_visit_date, 111),
         dp.descriptions,
		 dp.process_code,
		 dp.Seq,
		 dl.line_id,
		 dl.descriptions,
		 dl.TargetCapacity
)
union
(
-- 包装
select CONVERT(varchar(100), pp.end_time, 111) dateStr,
       dp.descriptions processName,
	   dp.process_code processCode,
       dp.Seq seq,
	   dl.line_id lineId,
	   dl.descriptions lineName,
	   COUNT(DISTINCT(asData.serial_nbr)) totalNum,
	   ISNULL(dl.TargetCapacity, 0) targetNum

from mes_main.dbo.assembly_status asData
	 left join mes_main.dbo.pack_pallets pp on asData.pallet_nbr = pp.pallet_nbr
	 left join mes_main.dbo.config_workstation cw on pp.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_main.dbo.df_processes dp on cw.process_code = dp.process_code and dp.active_flag = 1
	 left join mes_main.dbo.df_lines dl on dl.line_id = cw.line_id and dl.active_flag = 1
	 left join mes_main.dbo.wo_mfg wm on asData.workorder = wm.workorder

where pp.pallet_nbr is not null
      and pp.pallet_status > 0
      and pp.end_time >= @begin
	  and pp.end_time < @end
	  and wm.area_code in " + areas + @"
group by CONVERT(varchar(100), pp.end_time, 111),
         dp.descriptions,
		 dp.process_code,
		 dp.Seq,
		 dl.line_id,
		 dl.descriptions,
		 dl.TargetCapacity
)

union

(
-- 前后EL
select CONVERT(varchar(100), el.wks_visit_date, 111) dateStr,
       dp.descriptions processName,
	   dp.process_code processCode,
       dp.Seq seq,
	   dl.line_id lineId,
	   dl.descriptions lineName,
	   COUNT(DISTINCT(el.serial_nbr)) totalNum,
	   ISNULL(dl.TargetCapacity, 0) targetNum
from mes_level2_iface.dbo.el el
     left join mes_main.dbo.config_workstation cw on el.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_main.dbo.df_processes dp on cw.process_code = dp.process_code and dp.active_flag = 1
	 left join mes_main.dbo.df_lines dl on dl.line_id = cw.line_id and dl.active_flag = 1
	 left join mes_main.dbo.assembly_status asData on asData.serial_nbr = el.serial_nbr
	 left join mes_main.dbo.wo_mfg wm on asData.workorder = wm.workorder

where wm.area_code in " + areas + @"
	  and el.wks_visit_date >= @begin
	  and el.wks_visit_date < @end
	  and el.process_code In ('QEL', 'HEL')
group by CONVERT(varchar(100), el.wks_visit_date, 111),
         dp.descriptions,
		 dp.process_code,
		 dp.Seq,
		 dl.line_id,
		 dl.descriptions,
		 dl.TargetCapacity
)
union
(
-- IV
select CONVERT(varchar(100), iv.wks_visit_date, 111) dateStr,
       dp.descriptions processName,
	   dp.process_code processCode,
       dp.Seq seq,
	   dl.line_id lineId,
	   dl.descriptions lineName,
	   COUNT(DISTINCT(iv.serial_nbr)) totalNum,
	   ISNULL(dl.TargetCapacity, 0) targetNum 
from mes_level2_iface.dbo.iv iv
	 left join mes_main.dbo.config_workstation cw on iv.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_main.dbo.df_processes dp on cw.process_code = dp.process_code and dp.active_flag = 1
	 left join mes_main.dbo.df_lines dl on dl.line_id = cw.line_id and dl.active_flag = 1
	 left join mes_main.dbo.assembly_status asData on asData.serial_nbr = iv.serial_nbr
	 left join mes_main.dbo.wo_mfg wm on asData.workorder = wm.workorder

where wm.area_code in " + areas + @"
	  and iv.wks_visit_date >= @begin
	  and iv.wks_visit_date < @end
group by CONVERT(varchar(100), iv.wks_visit_date, 111),
         dp.descriptions,
		 dp.process_code,
		 dp.Seq,
		 dl.line_id,
		 dl.descriptions,
		 dl.TargetCapacity
)
) fullData
where 1 = 1 " + conditionStr + @"
order by lineId, dateStr desc, seq";
            using (IQuery query = mesMain.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }

                var result = new List<Row>();
                // The summary row is labelled 总计, with a blank line and date, and is appended
                // after every data row.
                var sumLine = new Row
                {
                    Line = "",
                    FactoryAlias = factoryAlias,
                    DateStr = "",
                    ProcessName = "总计"
                };

                for (int i = 0; i < query.Rows; i++)
                {
                    var tempRow = new Row
                    {
                        FactoryAlias = factoryAlias,
                        Line = query.Text(i, "lineName"),
                        DateStr = query.Text(i, "dateStr"),
                        ProcessName = query.Text(i, "processName"),
                        TargetNum = query.Int64(i, "targetNum"),
                        TotalNum = query.Int64(i, "totalNum"),
                        DifNum = query.Int64(i, "difNum")
                    };

                    result.Add(tempRow);

                    // 汇总
                    sumLine.TargetNum += tempRow.TargetNum;
                    sumLine.TotalNum += tempRow.TotalNum;
                    sumLine.DifNum += tempRow.DifNum;

                }

                // Added even when the query returns no rows, which gives a single 总计 row of zeros.
                result.Add(sumLine);

                return result;
            }
        }

        private static string Escape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
