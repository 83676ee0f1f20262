/*
 * Builds first-pass yield figures as SQL text and runs it through mesModel.DynamicListFromSql.
 * Each optional filter is spliced in as a quoted literal after SqlEscape. The five-argument
 * TwohoursHJ runs one temp-table script three times with different final selects, giving a pivot
 * by day, its row keys and its day list. TwohoursHJDefault, also reached through two four-argument
 * wrappers, counts OK-graded QEL visits against all mapped visits per station, production day and
 * shift. ATwoYL sets A2 serials that have QC 'H' visits against OK QEL output on the same day and
 * shift grid.
 */
using Apewer;
using SelvaNor.DAL;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Warehouse.Models.ReportModel;



namespace Warehouse.DAL.Report
{
    public class OnceMoldingRateDal
    {
        /// <summary>
        /// Doubles every single quote so a value can sit inside a '...' literal. Null comes back
        /// unchanged, and every caller here skips null or empty values before calling it.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        #region 电池一次成型良品率（8-19点为早班,20-7点为晚班）
        /// <summary>
        /// Returns a three-slot array from three runs of the same script. Slot 0 holds the per-day
        /// pivot, slot 1 the distinct machine, description and shift rows, and slot 2 the distinct
        /// days. A slot is null when its query returned null, and each filter is skipped when null
        /// or empty.
        /// </summary>
        public List<object>[] TwohoursHJ(string machine, string worktime, string workshop, string bt, string et)
        {
            List<object>[] objs = new List<object>[3];

            using (mesModel entities = new mesModel())
            {
                // Every fragment starts with " and", so any combination chains after the fixed
                // "d.serial_nbr <>''" predicate in sqlEE.
                string strWhere = string.Empty;

                if (!string.IsNullOrEmpty(machine))
                {
                    strWhere = strWhere + " and a.wks_id  = '" + SqlEscape(machine) + "'  ";
                }

                if (!string.IsNullOrEmpty(worktime))
                {
                    // This matches the raw shift code in trace_workstation_visit, not the
                    // description that sqlEE later stores in the shift_type column.
                    strWhere = strWhere + " and a.shift_type  = '" + SqlEscape(worktime) + "'  ";
                }

                if (!string.IsNullOrEmpty(workshop))
                {
                    strWhere = strWhere + " and b.area_code = '" + SqlEscape(workshop) + "'  ";
                }

                if (!string.IsNullOrEmpty(bt))
                {
                    // bt and et bound the raw visit timestamp inclusively and work independently,
                    // unlike the BETWEEN pairs used by the other queries here.
                    strWhere = strWhere + " and a.wks_visit_date >= '" + SqlEscape(bt) + "'  ";
                }

                if (!string.IsNullOrEmpty(et))
                {
                    strWhere = strWhere + " and a.wks_visit_date <= '" + SqlEscape(et) + "'  ";
                }

                // #temp holds distinct serial visits on M10 workstations whose serial also has a
                // QEL record in el and a non-empty assembly_status serial. #temmp then groups by
                // machine, shift description and day (style 120 gives yyyy-mm-dd). Wks_Nbr counts
                // all serials, and Wks_Bad_Nbr counts those found in qc_visit, each once because
                // the subquery groups by serial. The drop-if-exists guards let the script run
                // again where the temp tables still exist.
                string sqlEE =
" \r\n" +
"if exists (select * from tempdb.dbo.sysobjects where id = object_id(N'tempdb..#temp') and type='U')\r\n" +
"begin\r\n" +
"	drop table #temp   --删除临时表#temp\r\n" +
"end\r\n" +
"select distinct\r\n" +
"a.serial_nbr,a.wks_visit_date,a.wks_id,b.wks_desc,time.descriptions shift_type into #temp\r\n" +
"from mes_main.dbo.trace_workstation_visit a\r\n" +
"left join [mes_main].[dbo].[df_shift_type] time\r\n" +
"on a.shift_type=time.shift_type " +
"join mes_main.dbo.config_workstation b\r\n" +
"on a.wks_id = b.wks_id and b.process_code = 'M10'\r\n" +
"join mes_level2_iface.dbo.el c\r\n" +
"on a.serial_nbr = c.serial_nbr and c.process_code ='QEL'\r\n" +
"left join mes_main.dbo.assembly_status d\r\n" +
"on c.serial_nbr = d.serial_nbr\r\n" +
"where d.serial_nbr <>'' " + strWhere + "\r\n" +
"\r\n" +
"--select * from #temp\r\n" +
"\r\n" +
"if exists (select * from tempdb.dbo.sysobjects where id = object_id(N'tempdb..#temmp') and type='U')\r\n" +
"begin\r\n" +
"	drop table #temmp   --删除临时表#temmp\r\n" +
"end\r\n" +
"\r\n" +
"select a.wks_id,a.wks_desc,a.shift_type,Convert(Char(10),a.wks_visit_date,120) as wks_visit_date,count(a.serial_nbr) Wks_Nbr\r\n" +
",sum(case when b.serial_nbr is not null then 1 else 0 end) Wks_Bad_Nbr  \r\n" +
" into #temmp  \r\n" +
"from #temp a\r\n" +
"left join\r\n" +
"(\r\n" +
"select a.serial_nbr from #temp a\r\n" +
"left join mes_main.dbo.qc_visit b\r\n" +
"on a.serial_nbr = b.serial_nbr\r\n" +
"where b.serial_nbr is not null\r\n" +
"group by a.serial_nbr\r\n" +
")b\r\n" +
"on a.serial_nbr=b.serial_nbr\r\n" +
"group by a.wks_id,a.wks_desc,a.shift_type,Convert(Char(10),a.wks_visit_date,120)\r\n" +
"ORDER BY a.wks_id,a.wks_desc,a.shift_type,Convert(Char(10),a.wks_visit_date,120)";

                # region 一、sql1数据

                // @EE gains three columns per distinct day: pass count, good count (Wks_Nbr minus
                // Wks_Bad_Nbr) and a yield string built by integer division. For example, 199 good
                // of 200 gives 19900/200 = 99 and shows '99%'. Wks_Nbr is at least 1 in every
                // #temmp row, so the division never sees zero, and ISNULL puts 0 where a machine
                // and shift had no rows that day. Every generated column ends in a comma, which
                // the constant ''AA'' column closes.
                string sqlStr = 
sqlEE +
"DECLARE @sql_str VARCHAR(MAX)\r\n" +
"DECLARE @sql_col VARCHAR(MAX)\r\n" +
"DECLARE @EE VARCHAR(MAX)\r\n" +
"SET @EE='';\r\n" +
"select @EE = @EE+'ISNULL(MAX(CASE wks_visit_date WHEN '''+ wks_visit_date+'''THEN Wks_Nbr END ),0) as ['+wks_visit_date+'过站数],'\r\n " +
" +'ISNULL(MAX(CASE wks_visit_date WHEN '''+ wks_visit_date+'''THEN Wks_Nbr-Wks_Bad_Nbr END ),0) as ['+wks_visit_date+'良品数],'\r\n " +
" +'ISNULL(MAX(CASE wks_visit_date WHEN '''+ wks_visit_date+'''THEN cast((Wks_Nbr-Wks_Bad_Nbr)*100/Wks_Nbr as varchar(20))+''%'' END ),0)  as ['+wks_visit_date+'良品率],'\r\n" +
"from (SELECT wks_visit_date FROM #temmp GROUP BY wks_visit_date) A\r\n" +
"\r\n" +
"\r\n" +
"--select @EE\r\n" +
"\r\n" +
"select @sql_col =ISNULL(@sql_col + ',','') + wks_visit_date \r\n" +
"from #temmp\r\n" +
"group by wks_visit_date\r\n" +
"\r\n" +
"SET @sql_str = '\r\n" +
"SELECT * FROM (\r\n    " +
" SELECT wks_id as ''机台'',wks_desc,shift_type,'+@EE+' ''AA'' AS ''AA'' FROM #temmp\r\n    " +
"group by wks_id,wks_desc,shift_type) AS pvt \r\n" +
"ORDER BY pvt.机台'\r\n" +
"PRINT (@sql_str)\r\n" +
"EXEC (@sql_str);\r\n" +
"\r\n";
                # endregion
                # region 二、sql2数据
                // Reruns all of sqlEE and lists each machine, description and shift combination in
                // #temmp, matching the pivot rows.
                string sqlSt2 =
sqlEE +
"SELECT [wks_id], [wks_desc], [shift_type] \r\n" +
"FROM #temmp\r\n" +
"group by  [wks_id], [wks_desc], [shift_type]\r\n";
                # endregion
                # region 三、sql3数据
                // Reruns sqlEE again and returns the distinct days, one per group of pivot
                // columns.
                string sqlSt3 =
sqlEE +
"SELECT [wks_visit_date] \r\n" +
"FROM #temmp\r\n" +
"group by  [wks_visit_date]\r\n";
                # endregion

                // Three separate executions, each rebuilding #temp and #temmp from the same
                // filters before its final select.
                var list = entities.DynamicListFromSql(sqlStr);
                var list2 = entities.DynamicListFromSql(sqlSt2);
                var list3 = entities.DynamicListFromSql(sqlSt3);

                if (list != null)
                {
                    objs[0] = list.ToList();
                }
                else
                {
                    objs[0] = null;
                }
                if (list2 != null)
                {
                    objs[1] = list2.ToList();
                }
                else
                {
                    objs[1] = null;
                }
                if (list3 != null)
                {
                    objs[2] = list3.ToList();
                }
                else
                {
                    objs[2] = null;
                }
                if (objs != null)
                {
                    return objs;
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// 一次成型率（按时段、车间）：与 TwohoursHJDefault 相同的查询。
        /// </summary>
        public List<object>[] TwohoursHJ(string worktime, string bt, string et, string workshop) => TwohoursHJDefault(worktime, bt, et, workshop);

        /// <summary>
        /// 一次成型率（telratra）：与 TwohoursHJDefault 相同的查询。
        /// </summary>
        public List<object>[] TwohoursHJnewMITEVAN(string worktime, string bt, string et, string workshop) => TwohoursHJDefault(worktime, bt, et, workshop);

        // 获取默认搜索当天所有数据表
        public List<object>[] TwohoursHJDefault(string worktime, string bt, string et, string workshop)
        {
            // Counts QEL visits whose grade maps to OK or 正常 (molcount) against all mapped visits
            // (dencount), per station description, production day and shift. Mappings whose
            // dir_name is 转线 are excluded. Returns a one-slot array, or null when the query
            // returns null. Both four-argument wrappers pass worktime first, unlike the
            // five-argument TwohoursHJ.
            List<object>[] objs = new List<object>[1];

            using (mesModel entities = new mesModel())
            {
                string strwheres = string.Empty;
                string strWhere = string.Empty;
                string wheres = string.Empty;
                // The range applies only when both ends are set, and BETWEEN includes both. The
                // same strwheres goes into both subqueries, so numerator and denominator cover the
                // same rows.
                if (!string.IsNullOrEmpty(bt) && !string.IsNullOrEmpty(et))
                {
                    strwheres = strwheres + " and  el.wks_visit_date BETWEEN '" + SqlEscape(bt) + "' and '" + SqlEscape(et) + "' ";
                    
                }
                if (!string.IsNullOrEmpty(workshop))
                {
                    strwheres = strwheres + "  and mfg.area_code = '" + SqlEscape(workshop) + "'";
                    
                }
                // Applied after the join to da.shift, whose values are the '1' or '2' computed
                // inside the query.
                if (!string.IsNullOrEmpty(worktime))
                {
                    wheres =   " and da.shift = '" + SqlEscape(worktime) + "'";
                }

                // Hours 0 to 7 count toward the previous day; hours 8 to 19 are shift '1' and all
                // other hours are shift '2'. So 03:00 lands on the prior day in shift '2', 19:59
                // on its own day in shift '1', and 20:00 on its own day in shift '2'. DISTINCT
                // spans serial, visit time and grade, so a serial visiting at two times counts
                // twice. The inner join keeps only groups with at least one OK visit.
                string sqlStr =
    
                     "\r\n        SELECT da.wks_desc,da.shifttime,da.shift,da.qty as molcount,db.qty as dencount from (\r\n" +
                     "	        select aa.wks_desc,aa.shifttime,aa.shift,count(aa.serial_nbr) as qty\r\n" +
	                 "	        from(\r\n" +
		             "			    select distinct CASE WHEN   DATEPART(HOUR,el.wks_visit_date) >= 0 and  DATEPART(HOUR,el.wks_visit_date) <= 7 \r\n"+
						     "						THEN  CONVERT(varchar(10), DATEADD(dd, -1, el.wks_visit_date) , 120) \r\n" +
					  "                 ELSE   CONVERT(varchar(10), el.wks_visit_date, 120)\r\n" +
					  "                 END AS shifttime,\r\n" +
					    "			    wks.wks_desc,\r\n" +
					  "                 el.serial_nbr,\r\n" +
					 "				 el.wks_visit_date,\r\n" +
					  "                 CASE WHEN DATEPART(HOUR,el.wks_visit_date)>=8 and DATEPART(HOUR,el.wks_visit_date)<=19 then '1' ELSE '2' END as shift,\r\n" +
					  "                 CASE WHEN (map.dir_name='OK' or map.dir_name='正常') then 'OK' ELSE '' END as grade\r\n" +
		              "			    from mes_level2_iface.dbo.el el\r\n" +
                      "                 inner join mes_level2_iface.dbo.config_elgrade_mapping map on el.wks_id=map.wks_id AND el.el_grade=map.el_grade and map.dir_name <> '转线' \r\n" +
                     "				 inner join [mes_main].[dbo].[assembly_status] status on status.serial_nbr=el.serial_nbr\r\n" +
	                 "                   inner join [mes_main].[dbo].[wo_mfg] mfg on status.workorder=mfg.workorder\r\n" +
		             "			    inner join [mes_main].[dbo].config_workstation wks on wks.wks_id= el.wks_id\r\n" +
		             "			    where wks.process_code ='QEL' " + strwheres + " \r\n" +
		             "			    ) aa\r\n" +
			         "			    where aa.grade='OK'\r\n" +
			         "			    group by aa.wks_desc,aa.shifttime,aa.shift\r\n" +
	                 "		        ) da \r\n" +
	                 "	        inner join (\r\n" +
		             "		        select aa.wks_desc,aa.shifttime,aa.shift,count(aa.serial_nbr) as qty\r\n" +
		             "		        from(\r\n" +
			         "				select distinct CASE WHEN   DATEPART(HOUR,el.wks_visit_date) >= 0 and  DATEPART(HOUR,el.wks_visit_date) <= 7 \r\n" +
                          "						THEN  CONVERT(varchar(10), DATEADD(dd, -1, el.wks_visit_date) , 120) \r\n" +
                       "  ELSE   CONVERT(varchar(10), el.wks_visit_date, 120)\r\n" +
                       "    END AS shifttime,\r\n" +
						"wks.wks_desc,\r\n" +
                     "   el.serial_nbr,\r\n" +
			     "  el.wks_visit_date,\r\n" +
				     "           CASE WHEN DATEPART(HOUR,el.wks_visit_date)>=8 and DATEPART(HOUR,el.wks_visit_date)<=19 then '1' ELSE '2' END as shift,\r\n" +
			     "           CASE WHEN (map.dir_name='OK' or map.dir_name='正常') then 'OK' ELSE '' END as grade\r\n" +
				     "	from mes_level2_iface.dbo.el el\r\n" +
                     "           inner join mes_level2_iface.dbo.config_elgrade_mapping map on el.wks_id=map.wks_id AND el.el_grade=map.el_grade and map.dir_name <> '转线'\r\n" +
                     "           inner join [mes_main].[dbo].[assembly_status] status on status.serial_nbr=el.serial_nbr\r\n" +
			     "  inner join  [mes_main].[dbo].[wo_mfg] mfg on status.workorder=mfg.workorder\r\n" +
			     "  inner join [mes_main].[dbo].config_workstation wks on wks.wks_id= el.wks_id\r\n" +
			     "  where wks.process_code ='QEL'  " + strwheres + " \r\n" +
				     "	) aa\r\n" +
				     "	group by aa.wks_desc,aa.shifttime,aa.shift\r\n" +
			     "	) db on db.shifttime = da.shifttime and db.shift = da.shift and db.wks_desc = da.wks_desc\r\n"+
                        "   where 1=1  "+ wheres;
                var list = entities.DynamicListFromSql(sqlStr);
                if (list != null)
                {
                    objs[0] = list.ToList();
                    return objs;
                }
                return null;
            }
        }

        #endregion

        #region ATwoYL
        /// <summary>
        /// Returns molcount (A2 serials with QC records) and dencount (OK QEL visits) per
        /// production day and shift, using the same hour rules as TwohoursHJDefault. Returns a
        /// one-slot array, or null when the query returns null.
        /// </summary>
        public List<object>[] ATwoYL(string worktime, string bt, string et, string workshop)
        {
            List<object>[] objs = new List<object>[1];
            using (mesModel entities = new mesModel())
            {
                String Wheres = string.Empty;
                String WheresM = string.Empty;
                String WheresD = string.Empty;
                //时间条件
                if (!string.IsNullOrEmpty(bt) && !string.IsNullOrEmpty(et))
                {
                    // One range in three forms, applied only when both ends are set: Wheres on the
                    // 'H' QC visits that select the serials, WheresM on the outer qc_visit rows of
                    // those serials, and WheresD on the el visits.
                    Wheres = Wheres + " and  visit.create_date BETWEEN '" + SqlEscape(bt) + "' and '" + SqlEscape(et) + "' ";
                    WheresM = WheresM + " and   create_date BETWEEN '" + SqlEscape(bt) + "' and '" + SqlEscape(et) + "'";
                    WheresD = WheresD + " and  el.wks_visit_date BETWEEN '" + SqlEscape(bt) + "' and '" + SqlEscape(et) + "' ";
                }
                //车间条件
                if (!string.IsNullOrEmpty(workshop))
                {
                    // The workshop limits the serial selection and the denominator through
                    // wo_mfg.area_code. The outer qc_visit rows see only the WheresM range.
                    Wheres = Wheres + "  and mfg.area_code = '" + SqlEscape(workshop) + "'";
                    WheresD = WheresD + "  and mfg.area_code = '" + SqlEscape(workshop) + "'";
                }
                // 分子表脚本
                string sql3 =
                             " --分子  扣留数量 " +
                            "\r\n if exists (select * from tempdb.dbo.sysobjects where id = object_id(N'tempdb..#temmp_a2_molecule') and type='U')\r\n" +
                            "    begin drop table #temmp_a2_molecule end  --删除临时分子表#temmp_a2_molecule,分子表作用提取搜索时间内数据,处理好夜班时间\r\n" +
                            "    \r\n" +
                            "\t\tselect a2.shifttime,a2.serial_nbr,a2.shift into #temmp_a2_molecule from (\r\n" +
                            " select CASE WHEN   DATEPART(HOUR,create_date) >= 0 and  DATEPART(HOUR,create_date) <= 7 THEN  CONVERT(varchar(10), DATEADD(dd, -1, create_date) , 120) ELSE   CONVERT(varchar(10), create_date, 120)  END AS shifttime,serial_nbr,CASE WHEN DATEPART(HOUR,create_date)>=8 and DATEPART(HOUR,create_date)<=19 then '1' ELSE '2' END as shift  from [mes_main].dbo.qc_visit  where serial_nbr in (select visit.serial_nbr " +
                            " FROM [mes_main].dbo.qc_visit visit \r\n" +
                            "INNER join [mes_main].[dbo].[assembly_status] status on status.serial_nbr=visit.serial_nbr and status.final_grade like '%A2%'\r\n" +
                            "INNER join  [mes_main].[dbo].[wo_mfg] mfg on status.workorder=mfg.workorder\r\n" +
                            "where visit.visit_type='H' " + Wheres + " )" + WheresM + " ) as a2 GROUP BY a2.shifttime,a2.serial_nbr,a2.shift\r\n" +
                            " --select * from #temmp_a2_molecule\r\n" +
                            " \r\n" +
                            "--分母 当天QEL产量  条件:车间,时间范围\r\n" +
                            "if exists (select * from tempdb.dbo.sysobjects where id = object_id(N'tempdb..#temmp_a2_denominator') and type='U')\r\n" +
                            "    begin drop table #temmp_a2_denominator  end  --删除临时分母表#temmp_a2_denominator\r\n" +
                            "    \r\n" +
                            "\t\tselect \r\n" +
                            "\t\tCASE WHEN   DATEPART(HOUR,el.wks_visit_date) >= 0 and  DATEPART(HOUR,el.wks_visit_date) <= 7 THEN  CONVERT(varchar(10), DATEADD(dd, -1, el.wks_visit_date) , 120) ELSE   CONVERT(varchar(10), el.wks_visit_date, 120)  END AS shifttime,el.serial_nbr,el.wks_visit_date,\r\n" +
                            "\t\tCASE WHEN DATEPART(HOUR,el.wks_visit_date)>=8 and DATEPART(HOUR,el.wks_visit_date)<=19 then '1' ELSE '2' END as shift  into #temmp_a2_denominator  from mes_level2_iface.dbo.el el \r\n" +
                            "    inner join mes_level2_iface.dbo.config_elgrade_mapping map on el.wks_id=map.wks_id AND el.el_grade=map.el_grade\r\n" +
                            "\t\tINNER join [mes_main].[dbo].[assembly_status] status on status.serial_nbr=el.serial_nbr\r\n" +
                            "\t\tINNER join  [mes_main].[dbo].[wo_mfg] mfg on status.workorder=mfg.workorder\r\n" +
                            "    where el.process_code ='QEL' and (map.dir_name='OK' or map.dir_name='正常') " + WheresD + "\r\n" +
                            " --select * from #temmp_a2_denominator\r\n";
                        
                // sql3 fills #temmp_a2_molecule with the qc_visit rows of the selected serials,
                // grouped so each serial counts once per day and shift. It fills
                // #temmp_a2_denominator with one row per OK or 正常 QEL el visit, without DISTINCT.
                // This shift filter is applied to both tables.
                string wheres = string.Empty;
                if (!string.IsNullOrEmpty(worktime))
                {
                    wheres = " where shift = '" + SqlEscape(worktime) + "'";
                }
                    // The denominator groups drive the result. The left join drops day-shifts with
                    // no OK QEL visits and reports molcount 0 where no A2 serial fell. For
                    // example, 5 A2 serials against 400 QEL visits give molcount 5 and dencount
                    // 400; no ratio is computed here.
                    string sqlSt4 = sql3 +
                                "select den.shifttime,den.shift,CASE WHEN  molcount IS NULL THEN 0 ELSE molcount END AS molcount ,CASE WHEN  dencount IS NULL THEN 0 ELSE dencount END AS dencount  from (\r\n" +
                                " select shifttime,count(1) dencount,shift from #temmp_a2_denominator " + wheres + " GROUP BY shifttime,shift\r\n" +
                                "            ) den \r\n" +
                                "           left join (\r\n" +
                                "                select shifttime,count(1) molcount,shift from #temmp_a2_molecule " + wheres + " GROUP BY shifttime,shift\r\n" +
                                "           ) as mol \r\n" +
                                "                on mol.shifttime=den.shifttime and mol.shift = den.shift ORDER BY den.shifttime" 
                                ;
                    var lists = entities.DynamicListFromSql(sqlSt4);

                    if (lists != null)
                    {
                        objs[0] = lists.ToList();
                        return objs;
                    }
                    return null;
                
            }
        }
        #endregion
    }

}
