/*
 * Reads and writes workshop capacity data in the MES SQL Server databases, building every
 * statement as text and passing each interpolated value through SqlText to double its quotes.
 * Lookup methods return areas, lines and processes as JSON strings, DataTables or dynamic lists.
 * The pc_config table holds capacity targets: SavePcConfig replaces the rows with a null _key,
 * SetPcConfig upserts 'Workshop Kanban' N60 rows, and GetPcConfig reads all rows back.
 * WorkshopSiteCapacityNewMITEVAN and PeriodCapacityData count serial numbers per line, process and
 * time group, and listToobj turns such rows into one dictionary per line and process with two-hour
 * columns, a target and a total.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using One.MesReport;


namespace Warehouse.DAL.WorkshopSiteCapacity
{
    /// <summary>
    /// Holds no fields; each method opens and disposes its own mesModel, so calls share no state
    /// and need no set order, except that SavePcConfig calls delPcConfig itself.
    /// </summary>
    public class WorkshopSiteCapacityDal
    {
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string SqlText(string value)
        {
            // Doubling each quote lets the value sit inside a '...' SQL literal, so O'Neil becomes
            // O''Neil. A null input stays null and concatenates as nothing.
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// 获取所有车间
        /// </summary>
        /// <returns></returns>
        public string GetPcAreas()
        {
            using (var db = new mesModel())
            {
                StringBuilder sb = new StringBuilder();
                // The NULL PC column gives every row an empty target slot. The processes subquery
                // is limited to the ten listed codes.
                sb.Append("select A.descriptions 车间, B.descriptions 产线, C.descriptions 工序, NULL as PC from mes_main.dbo.df_areas A ");
                sb.Append("left join mes_main.dbo.df_lines B on A.area_code = B.area_code "); 
                sb.Append("left join (select descriptions, active_flag from mes_main.dbo.df_processes where descriptions in ( "); 
                sb.Append("'M10', 'M15', 'N30', 'M45', 'N50', 'P100', 'QEL', 'HEL', 'FQC', 'N40')) C "); 
                // Processes are matched to lines only by active_flag. Each line therefore pairs
                // with every listed process that has the same flag value, giving one row per line
                // and process.
                sb.Append("on B.active_flag = C.active_flag ");
                var area = db.DynamicListFromSql(sb.ToString());

                // The dynamic rows are returned as a JSON array string, not as objects.
                return JsonConvert.SerializeObject(area);
            }
        }

        /// <summary>
        /// 获取所有车间
        /// </summary>
        /// <returns></returns>
        public string GetPcForType(string type)
        {
            using (var db = new mesModel())
            {
                // Only active areas and active lines are kept, because the null-description filter
                // turns the line join into an inner match. The target comes from the pc_config row
                // keyed by area_code, line_id, the given _Key and Working 'N60', and is null when
                // no such row exists. The column alias matches the name that SetPcConfig reads
                // from its DataTable.
                var sqlstr = $@"select A.descriptions 车间 ,A.area_code, B.descriptions 产线,B.line_id, config.value as '产能目标(块)'  from mes_main.dbo.df_areas A 
                            left join mes_main.dbo.df_lines B on B.active_flag=1 and  A.area_code = B.area_code
                            left join mes_report.dbo.pc_config config on config.workshop = A.area_code and config.Line = B.line_id and _Key = '{SqlText(type)}' and Working='N60'
                            where A.descriptions is not null and B.descriptions is not null and A.active_flag=1
                            ";
                // sqlstr is already a string, so ToString returns it unchanged.
                var pg = db.DynamicListFromSql(sqlstr.ToString());

                return JsonConvert.SerializeObject(pg);
            }
        }

        /// <summary>
        /// 获取产线
        /// </summary>
        /// <returns></returns>
        public DataTable GetPcline()
        {
            using (var db = new mesModel())
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("select descriptions from mes_main.dbo.df_lines");
                var pg = db.DynamicListFromSql(sb.ToString());
                // Serializing the dynamic rows and deserializing them as DataTable lets
                // Newtonsoft's DataTable converter build the table, with one descriptions column
                // per line row.
                return (DataTable)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(pg), typeof(DataTable));
            }
        }

        /// <summary>
        /// 清空旧数据
        /// </summary>
        public void delPcConfig()
        {
            // Only rows with a null _key are removed. Rows written by SetPcConfig carry _key
            // 'Workshop Kanban' and survive.
            var sql = @"DELETE FROM mes_report.dbo.pc_config where _key is null";
            using (var db = new mesModel())
            {
                db.ExecuteSqlCommand(sql);
            }
        }

        /// <summary>
        /// 存储产能配置信息
        /// </summary>
        /// <param name="dt"></param>
        public void SavePcConfig(DataTable dt)
        {
            using (var db = new mesModel())
            {
                StringBuilder sb = new StringBuilder();
                // All rows go into one multi-row INSERT. The DataTable's columns are read by
                // position: 0 is WorkShop, 1 is Line, 2 is Working and 3 is value.
                sb.Append("insert into mes_report.dbo.pc_config (WorkShop, Line, Working, value) VALUES ");
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    sb.Append("(");
                    sb.Append("'" + SqlText(dt.Rows[i][0].ToString()) + "', ");
                    sb.Append("'" + SqlText(dt.Rows[i][1].ToString()) + "', ");
                    sb.Append("'" + SqlText(dt.Rows[i][2].ToString()) + "', ");
                    // An empty or DBNull fourth cell stores 0, since DBNull prints as an empty
                    // string. Any other text goes through int.Parse, which throws on values such
                    // as "12.5" before any SQL runs.
                    if (!string.IsNullOrEmpty(dt.Rows[i][3].ToString()))
                    {
                        sb.Append(int.Parse(dt.Rows[i][3].ToString()) + "),");
                    }
                    else
                    {
                        sb.Append("0),");
                    }
                }
                delPcConfig();//先清空 之前的数据: only once every new row is built, so a bad value keeps the old ones
                // Substring drops the trailing comma left by the last tuple, so "...('A', 'L1',
                // 'M10', 5)," ends at the closing bracket. delPcConfig uses its own mesModel, so
                // the delete and this insert are separate commands.
                db.ExecuteSqlCommand(sb.ToString().Substring(0, sb.ToString().Length - 1));

            }
        }

        /// <summary>
        /// 存储产能目标信息
        /// </summary>
        /// <param name="dt"></param>
        public void SetPcConfig(DataTable dt)
        {
            using (var db = new mesModel())
            {
                // Each row adds its own IF EXISTS / UPDATE / ELSE INSERT block, and the whole
                // batch is sent as one command. Rows must carry the area_code, line_id and 产能目标(块)
                // columns that GetPcForType returns.
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // value is the literal used by the INSERT branch: the bare word NULL for a
                    // DBNull cell, or the quoted text otherwise.
                    string value = "NULL";
                    if(!Convert.IsDBNull(dt.Rows[i]["产能目标(块)"]))
                    {
                        value = "'" + SqlText(dt.Rows[i]["产能目标(块)"].ToString()) + "'";
                    }
                    // The existence test uses the same four keys as the UPDATE. Re-saving an area
                    // and line therefore rewrites the row found there instead of adding another
                    // 'Workshop Kanban' N60 row.
                    sb.Append($@"if exists(select * from  mes_report.[dbo].[pc_config] where _key = 'Workshop Kanban' and WorkShop='{SqlText(dt.Rows[i]["area_code"].ToString())}' and Line='{SqlText(dt.Rows[i]["line_id"].ToString())}' and Working ='N60'   )
                                        begin
                                          update mes_report.[dbo].[pc_config]  set value = '{SqlText(dt.Rows[i]["产能目标(块)"].ToString())}' where _key = 'Workshop Kanban' and WorkShop = '{SqlText(dt.Rows[i]["area_code"].ToString())}' and Line = '{SqlText(dt.Rows[i]["line_id"].ToString())}' and Working = 'N60'
                                        end
                                     else
                                        begin
                                          INSERT INTO mes_report.[dbo].[pc_config]([_key], [_flag],  [WorkShop], [Line], [Working], [value], [monthTime]) VALUES(N'Workshop Kanban', NULL, N'{SqlText(dt.Rows[i]["area_code"].ToString())}', N'{SqlText(dt.Rows[i]["line_id"].ToString())}', N'N60', {value}, NULL);
                                        end;"); 
                }
                db.ExecuteSqlCommand(sb.ToString());

            }
        }

        /// <summary>
        /// 获取车间
        /// </summary>
        /// <returns></returns>
        public List<dynamic> GetWorking()
        {
            // Returns every column of every df_areas row, active or not.
            using (var db = new mesModel())
            {
                var sql = "select * from mes_main.dbo.df_areas";
                var list = db.DynamicListFromSql(sql);
                return list.ToList();
            }
        }


        /// <summary>
        /// 获取归集表内容
        /// </summary>
        /// <returns></returns>
        public List<dynamic> GetPcConfig()
        {
            using (var db = new mesModel())
            {
                // Rows of every _key are returned. listToobj matches their WorkShop, Line, Working
                // and value members.
                var sql = "select _key,_flag,id,workshop,line,working,value,monthTime from mes_report.dbo.pc_config";
                var list = db.DynamicListFromSql(sql);
                return list.ToList();
            }
        }


        public List<dynamic> WorkshopSiteCapacityNewMITEVAN(WorkshopSiteCapacityNewModel para)
        {
            using (var db = new mesModel())
            {
                string sqlDate = string.Empty;
                string sqlWhere = string.Empty;
                string sqlArea = string.Empty;
                string strWorkOrder = string.Empty;
                string strWhere = string.Empty;
                string strLine = string.Empty;
                string sql = string.Empty;
                // These defaults apply when the request has no range or no interval: groups start
                // at 10:00, that is 600 minutes after midnight, and each group lasts 60 minutes.
                int beginTime = 10 * 60;
                int interval = 1*60;

                // The range filter is added only when TestTimeBegin and Date are both non-empty.
                // The end bound is exclusive. Three copies are built because the branches filter
                // on different columns: wks_visit_date, pack_date and create_date.
                if (!string.IsNullOrEmpty(para.TestTimeBegin.ToString()) && !string.IsNullOrEmpty(para.Date.ToString()))
                {
                    var beginday = para.TestTimeBegin.ToString();
                    var endday = para.TestTimeEnd.ToString();
                    sqlWhere += "and o.wks_visit_date >= '" + SqlText(Convert.ToString(beginday)) + "'";
                    sqlWhere += "and o.wks_visit_date < '" + SqlText(Convert.ToString(endday)) + "'";
                    sqlDate += "and o.pack_date >= '" + SqlText(Convert.ToString(beginday)) + "'";
                    sqlDate += "and o.pack_date < '" + SqlText(Convert.ToString(endday)) + "'";
                    strWhere += "and o.create_date >= '" + SqlText(Convert.ToString(beginday)) + "'";
                    strWhere += "and o.create_date < '" + SqlText(Convert.ToString(endday)) + "'";
                    // beginTime is the begin time in minutes after midnight, so 08:30 gives 510.
                    // Seconds are ignored.
                    beginTime = DateTime.Parse(beginday.ToString()).Hour * 60 + DateTime.Parse(beginday.ToString()).Minute;
                }
                if (!string.IsNullOrEmpty(para.Interval.ToString()))
                {
                    // Interval is given in hours and stored in minutes, so 2 becomes 120.
                    interval =Convert.ToInt32(para.Interval.ToString()) * 60;
                }
                if (!string.IsNullOrEmpty(para.WorkShop.ToString()))
                {
                    // The workshop filter reaches the visit, EL and IV branches through sqlWhere
                    // and the pack branch through sqlDate. The security-code branch uses neither
                    // and is not filtered by workshop.
                    sqlWhere += " and b.[area_code] = '" + SqlText(Convert.ToString(para.WorkShop)) + "'";
                    sqlDate += " and b.[area_code] = '" + SqlText(Convert.ToString(para.WorkShop)) + "'";
                }
                // An empty Station or "ALL" means no process filter. Otherwise sqlArea filters the
                // combined set T, and sqlDate also filters the pack branch.
                if (!string.IsNullOrEmpty(para.Station.ToString())&& para.Station.ToString()!= "ALL")
                {
                    sqlArea += " AND T.process_code = '" + SqlText(Convert.ToString(para.Station)) + "'";
                    sqlDate += " AND b.process_code = '" + SqlText(Convert.ToString(para.Station)) + "'";
                }
                 
                if (!string.IsNullOrEmpty(para.Line.ToString()))
                {
                    // strWorkOrder filters the four workstation-based branches on b.line_id. The
                    // security-code log has no workstation join, so strLine filters it on its own
                    // line column instead.
                    strWorkOrder += " AND b.line_id = '" + SqlText(Convert.ToString(para.Line)) + "'";
                }
                if (!string.IsNullOrEmpty(para.Line.ToString()))
                {
                    strLine += " AND o.line = '" + SqlText(Convert.ToString(para.Line)) + "'";
                }
                if(para.WorkOrder.Any())
                {
                    // The work orders become IN ('a','b') with each value quoted. Because this
                    // goes through strWorkOrder, the security-code branch is not filtered by work
                    // order. An empty list adds no filter.
                    var strSql = string.Join("','", para.WorkOrder.Select(w => SqlText(w)));
                    strWorkOrder += " AND asData.workorder IN ('" + strSql + "')";
                }

                // groupid = (minutes of day − (beginTime − days since the begin date × 1440))
                // integer-divided by interval. With begin 08:00 and a 60-minute interval, a visit
                // at 10:15 the same day gives (615 − 480) / 60 = 2. A visit at 01:30 the next day
                // gives (90 − (480 − 1440)) / 60 = 17. Workstation visits count every row, EL, IV
                // and pack count each serial once with its latest time, and the security log
                // counts successful validations as process 防伪码.
                sql = $@"
                    if object_id('tempdb..#workshopcapacityline') is not null  
	                    drop table #workshopcapacityline

                    select T.groupid,T.lineName,T.line_id,T.process_code,count(T.wks_visit_date) as number 
                        into #workshopcapacityline
                    from(
                    (select o.serial_nbr,line.descriptions lineName, b.line_id,b.process_code,o.wks_visit_date,((datename(hh,o.wks_visit_date)*60+datename(mi,o.wks_visit_date)) - ({beginTime} - DATEDIFF(DAY, '{SqlText(para.TestTimeBegin.ToString())}', o.wks_visit_date) * 24 * 60) ) / {interval} as groupid from mes_main.dbo.trace_workstation_visit as o 
                    LEFT JOIN mes_main.dbo.config_workstation b
                    on o.wks_id = b.wks_id
                    left Join mes_main.dbo.df_lines line on b.line_id = line.line_id
                    left join mes_main.dbo.assembly_status asData on asData.serial_nbr = o.serial_nbr
                    where b.process_code in ('M10','M15','N30', 'N40', 'M45', 'N50', 'N60') and asData.serial_nbr is not null
                          {sqlWhere}
                          {strWorkOrder}
                    )
                    UNION ALL
                    (select o.serial_nbr,
						   line.descriptions lineName, b.line_id,
	                       b.process_code,
	                       max(o.wks_visit_date) as wks_visit_date,
	                       max(((datename(hh,o.wks_visit_date)*60 + datename(mi,o.wks_visit_date)) - ({beginTime} - DATEDIFF(DAY, '{SqlText(para.TestTimeBegin.ToString())}', o.wks_visit_date) * 24 * 60))/{interval}) as groupid 
                    from mes_level2_iface.dbo.el as o 
                         LEFT JOIN mes_main.dbo.config_workstation b on o.wks_id = b.wks_id
                         left Join mes_main.dbo.df_lines line on b.line_id = line.line_id
                         left join mes_main.dbo.assembly_status asData on asData.serial_nbr = o.serial_nbr
                    where b.process_code in ('QEL','HEL') and asData.serial_nbr is not null
                          {sqlWhere}
                          {strWorkOrder}
                        GROUP BY o.serial_nbr,line.descriptions,b.line_id,b.process_code
                    )
                    UNION ALL
                    (select o.serial_nbr,
						   line.descriptions lineName, b.line_id,
	                       b.process_code,
	                       max(o.wks_visit_date) as wks_visit_date,
	                       max(((datename(hh,o.wks_visit_date)*60 + datename(mi,o.wks_visit_date)) - ({beginTime} - DATEDIFF(DAY, '{SqlText(para.TestTimeBegin.ToString())}', o.wks_visit_date) * 24 * 60))/{interval}) as groupid 
                    from mes_level2_iface.dbo.iv as o 
                         LEFT JOIN mes_main.dbo.config_workstation b on o.wks_id = b.wks_id
                         left Join mes_main.dbo.df_lines line on b.line_id = line.line_id
                         left join mes_main.dbo.assembly_status asData on asData.serial_nbr = o.serial_nbr
                    where b.process_code in ('IV') and asData.serial_nbr is not null
                          {sqlWhere}
                          {strWorkOrder}
                        GROUP BY o.serial_nbr,line.descriptions,b.line_id,b.process_code
                    )
                    UNION ALL
                    (
                    select o.serial_nbr,
						   line.descriptions lineName, b.line_id,
	                       b.process_code,
	                       max(o.pack_date) as pack_date,
	                       max(((datename(hh,o.pack_date)*60 + datename(mi,o.pack_date)) - ({beginTime} - DATEDIFF(DAY, '{SqlText(para.TestTimeBegin.ToString())}', o.pack_date) * 24 * 60))/{interval}) as groupid 
                    from mes_main.dbo.assembly_status as o 
	                     left join mes_main.dbo.pack_pallets p on o.pallet_nbr = p.pallet_nbr
                         LEFT JOIN mes_main.dbo.config_workstation b on p.wks_id = b.wks_id
                         left Join mes_main.dbo.df_lines line on b.line_id = line.line_id
                         left join mes_main.dbo.assembly_status asData on asData.serial_nbr = o.serial_nbr
                    where b.process_code in ('P100') and ISNULL(o.pallet_nbr, '') <> ''
                          {sqlDate}
                          {strWorkOrder}
                        GROUP BY o.serial_nbr,line.descriptions,b.line_id,b.process_code
                    )
                    UNION ALL
					(select o.serial_nbr,line.descriptions lineName, line.line_id,'防伪码' as process_code,o.create_date,
					((datename(hh,o.create_date)*60+datename(mi,o.create_date)) - ({beginTime} - DATEDIFF(DAY, '{SqlText(para.TestTimeBegin.ToString())}', o.create_date) * 24 * 60))/{interval} as groupid 
					from [mes_main].[dbo].[wks_SerialSecurityCode_Log] as o 
                    left Join mes_main.dbo.df_lines line on o.line = line.line_id
                    left join mes_main.dbo.assembly_status asData on asData.serial_nbr = o.serial_nbr
                    where 
					asData.serial_nbr is not null and 
					o.valiType = 'success'
                        {strWhere}
                        {strLine}
                    )
                    ) as T
                    where ISNULL(T.lineName, '') <> ''
                          {sqlArea}
                    group by T.groupid,T.process_code,T.lineName,T.line_id
                    order by groupid 

                    SELECT lineName,line_id,groupid,

                        max(CASE process_code WHEN 'M10' THEN number ELSE 0 end) M10,

                        max(CASE process_code WHEN 'M15' THEN number ELSE 0 end) M15,

                        max(CASE process_code WHEN 'N30' THEN number ELSE 0 end) N30,

                        max(CASE process_code WHEN 'N40' THEN number ELSE 0 end) N40,

                        max(CASE process_code WHEN 'M45' THEN number ELSE 0 end) M45,

                        max(CASE process_code WHEN 'N50' THEN number ELSE 0 end) N50,

                        max(CASE process_code WHEN 'N60' THEN number ELSE 0 end) N60,

                        max(CASE process_code WHEN 'QEL' THEN number ELSE 0 end) QEL,

                        max(CASE process_code WHEN 'HEL' THEN number ELSE 0 end) HEL,

                        max(CASE process_code WHEN 'P100' THEN number ELSE 0 end) P100,

                        max(CASE process_code WHEN 'IV' THEN number ELSE 0 end) IV,

                        max(CASE process_code WHEN '防伪码' THEN number ELSE 0 end) Security

                    FROM #workshopcapacityline

                    GROUP BY line_id,groupid, lineName
                    order by line_id,groupid, lineName";

                // The batch fills the temp table and then pivots it into one row per line and
                // group, with a column per process code. MAX only picks the single count per line,
                // group and process, and a process with no count shows 0.
                var list = db.DynamicListFromSql(sql);
                return list.ToList();
            }
        }

        public List<Dictionary<string,object>> listToobj(List<dynamic> res, string testTimeBegin, string testTimeEnd)
        {
            // Targets are loaded once per call and then searched for every line and process pair.
            var pcconfig = GetPcConfig();

            // Builds the distinct area and line pairs. res rows must expose areaName, lineName,
            // line_id and groupid, as the rows from PeriodCapacityData do.
            var linelist = res.OrderBy(x => x.areaName).OrderBy(x => x.line_id).Select(x => new { areaName = x.areaName, lineName = x.lineName }).Distinct().ToList();

            List<timearr> timelist = new List<timearr> { };
            DateTime StartTime = Convert.ToDateTime(testTimeBegin);
            DateTime EndTime = Convert.ToDateTime(testTimeEnd);
            string processName = string.Empty;

            // Two-hour windows are labelled by hour only, and the do-while always makes at least
            // one. For 20:00 to 08:00 the windows are 20-22, 22-00 (end stored as 24), 00-02 and
            // so on up to 06-08. A begin at 08:30 yields 08-10 with startime 8. A range longer
            // than 24 hours repeats a label, and the Dictionary.Add below then throws.
            do
            {
                var ks = StartTime.ToString("HH");
                StartTime = StartTime.AddHours(2);
                var js = StartTime.ToString("HH");
                timearr mt = new timearr { timestr = ks + "-" + js, startime = Convert.ToInt32(ks), endtime = Convert.ToInt32(js) > Convert.ToInt32(ks) ? Convert.ToInt32(js) : Convert.ToInt32(js) + 24 };
                timelist.Add(mt);
            }
            while (StartTime < EndTime);

            List<Dictionary<string, object>> dicarr = new List<Dictionary<string, object>> { };
            // With no data rows the result is an empty list, even though windows were built.
            if (res.Count != 0)
            {
                // A JSON round trip turns the dynamic rows into typed DataResponse objects, so
                // their count columns can be summed.
                List<DataResponse> jsres = JsonConvert.DeserializeObject<List<DataResponse>>(JsonConvert.SerializeObject(res));
                // Each area and line gets exactly ten dictionaries, one per code listed here, in
                // this order.
                string[] arrything = "M10,M15,N30,N40,M45,N50,P100,QEL,HEL,FQC".Split(',');
                int pc = 0;
                foreach (var line in linelist)
                {
                    foreach (var process_code in arrything)
                    {
                        Dictionary<string, object> dic = new Dictionary<string, object> { };
                        dic.Add("车间", line.areaName);
                        dic.Add("产线", line.lineName);
                        pc = 0;
                        // PC is the value of the first config row whose WorkShop, Line and Working
                        // equal the area name, line name and code. Otherwise it is 0, added once
                        // the last row has been checked with no match, or straight away when the
                        // config is empty.
                        if (pcconfig.Count > 0)
                        {
                            for (int pci = 0; pci < pcconfig.Count; pci++)
                            {
                                if ((pcconfig[pci].WorkShop==line.areaName) && (pcconfig[pci].Line == line.lineName) && (pcconfig[pci].Working == process_code))
                                {
                                    pc += 1;
                                    dic.Add("PC", pcconfig[pci].value);
                                    break;
                                }

                                if ((pci == (pcconfig.Count - 1)) && (pc == 0))
                                {
                                    dic.Add("PC", 0);
                                }
                            }
                        }
                        else
                        {
                            dic.Add("PC", 0);
                        }



                        // Every one of the ten codes sets processName, so no name carries over
                        // from the previous code.
                        if (process_code.Equals("M10"))
                        {
                            processName = "焊接";
                        }
                        if (process_code.Equals("M15"))
                        {
                            processName = "叠层";
                        }
                        if (process_code.Equals("N30"))
                        {
                            processName = "层压";
                        }
                        if (process_code.Equals("M45"))
                        {
                            processName = "装框";
                        }
                        if (process_code.Equals("N50"))
                        {
                            processName = "清洗";
                        }
                        if (process_code.Equals("P100"))
                        {
                            processName = "包装";
                        }
                        if (process_code.Equals("QEL"))
                        {
                            processName = "前EL";
                        }
                        if (process_code.Equals("HEL"))
                        {
                            processName = "后EL";
                        }
                        if (process_code.Equals("N40"))
                        {
                            processName = "层压后检验";
                        }
                        if (process_code.Equals("FQC"))
                        {
                            processName = "终检";
                        }
                        dic.Add("工序", processName);
                        long all = 0;

                        // Each window sums this code's column over this area and line's rows whose
                        // groupid lies in [startime, endtime). For example, window 22-00 takes
                        // groupids 22 and 23 because its end is 24. The same sum is added to the
                        // running total.
                        foreach (timearr tis in timelist)
                        {
                            #region 方法二
                            var lineresre = jsres.FindAll(s => s.areaName == line.areaName && s.lineName == line.lineName && Convert.ToInt32(s.groupid) >= tis.startime && Convert.ToInt32(s.groupid) < tis.endtime).ToList();
                            if (process_code == "M10")
                            {
                                dic.Add(tis.timestr, lineresre.Sum(s => s.M10));
                                all += lineresre.Sum(s => s.M10);
                            }
                            if (process_code == "M15")
                            {
                                dic.Add(tis.timestr, lineresre.Sum(s => s.M15));
                                all += lineresre.Sum(s => s.M15);
                            }
                            if (process_code == "N30")
                            {
                                dic.Add(tis.timestr, lineresre.Sum(s => s.N30));
                                all += lineresre.Sum(s => s.N30);
                            }
                            if (process_code == "M45")
                            {
                                dic.Add(tis.timestr, lineresre.Sum(s => s.M45));
                                all += lineresre.Sum(s => s.M45);
                            }
                            if (process_code == "N50")
                            {
                                dic.Add(tis.timestr, lineresre.Sum(s => s.N50));
                                all += lineresre.Sum(s => s.N50);
                            }
                            if (process_code == "P100")
                            {
                                dic.Add(tis.timestr, lineresre.Sum(s => s.P100));
                                all += lineresre.Sum(s => s.P100);
                            }
                            if (process_code == "QEL")
                            {
                                dic.Add(tis.timestr, lineresre.Sum(s => s.QEL));
                                all += lineresre.Sum(s => s.QEL);
                            }
                            if (process_code == "HEL")
                            {
                                dic.Add(tis.timestr, lineresre.Sum(s => s.HEL));
                                all += lineresre.Sum(s => s.HEL);
                            }
                            if (process_code == "N40")
                            {
                                dic.Add(tis.timestr, lineresre.Sum(s => s.N40));
                                all += lineresre.Sum(s => s.N40);
                            }
                            if (process_code == "FQC")
                            {
                                dic.Add(tis.timestr, lineresre.Sum(s => s.FQC));
                                all += lineresre.Sum(s => s.FQC);
                            }
                            #endregion
                        }

                        // All is the total of this line and process over every window.
                        dic.Add("All", all);
                        dicarr.Add(dic);
                    }

                }
            }
            return dicarr;
        }

        public List<dynamic> PeriodCapacityData(dynamic para,string working)
        {
            using (var db = new mesModel())
            {
                string sqlDate = string.Empty;
                string sqlWhere = string.Empty;
                string sqlArea = string.Empty;
                string sql = string.Empty;
                int beginTime = 10 * 60;
                int interval = 1 * 60;

                // Both range ends are required here, and the end bound is inclusive. There is no
                // create_date filter because this query has no security-code branch.
                if (!string.IsNullOrEmpty(para.TestTimeBegin.ToString()) && !string.IsNullOrEmpty(para.TestTimeEnd.ToString()))
                {
                    string beginday = para.TestTimeBegin.ToString();
                    string endday = para.TestTimeEnd.ToString();
                    sqlWhere += "and o.wks_visit_date >= '" + SqlText(Convert.ToString(beginday)) + "'";
                    sqlWhere += "and o.wks_visit_date <= '" + SqlText(Convert.ToString(endday)) + "'";
                    sqlDate += "and o.pack_date >= '" + SqlText(Convert.ToString(beginday)) + "'";
                    sqlDate += "and o.pack_date <= '" + SqlText(Convert.ToString(endday)) + "'";
                    // beginTime and interval fill only placeholders {1}–{3}, {5}–{7} and {9}–{11},
                    // which sit on lines starting with --. groupid is therefore DATEPART(hh), the
                    // hour of day from 0 to 23, which is what the windows in listToobj compare
                    // against.
                    beginTime = DateTime.Parse(beginday.ToString()).Hour * 60 + DateTime.Parse(beginday.ToString()).Minute;
                }
                if (!string.IsNullOrEmpty(para.Interval.ToString()))
                {
                    interval = Convert.ToInt32(para.Interval.ToString()) * 60;
                }
                
                // The visit branch keeps, for each serial and process, only the visit with the
                // highest aiid, then joins back to get its time and workstation, so each serial
                // counts once per process. EL and IV count every row, and pack counts each
                // assembly_status row. The final SELECT keeps only the area whose code equals
                // working and leaves out the N60 column.
                var sqllist = @"
                    if object_id('tempdb..#workshopcapacityline') is not null  
	                    drop table #workshopcapacityline

                    select T.groupid,T.lineName,T.line_id,T.area_code,T.process_code,count(T.wks_visit_date) as number 
                        into #workshopcapacityline
                    from(
                    (select  a.serial_nbr,line.descriptions lineName,c.line_id,c.process_code,b.wks_visit_date,c.area_code,
                        DATEPART(hh, b.wks_visit_date) groupid
                    from(select max(aiid) as id,o.serial_nbr from mes_main.dbo.trace_workstation_visit as o 
                    LEFT JOIN mes_main.dbo.config_workstation b
                    on o.wks_id = b.wks_id
                    where b.process_code in ('M10','M15','N30', 'N40', 'M45', 'N50', 'N60') 
                          {0} GROUP BY o.serial_nbr,b.process_code) a
                    LEFT JOIN mes_main.dbo.trace_workstation_visit b
                    on a.id = b.aiid and a.serial_nbr = b.serial_nbr
                    LEFT JOIN mes_main.dbo.config_workstation c
                    on b.wks_id = c.wks_id
                    LEFT JOIN mes_main.dbo.df_lines line on c.line_id = line.line_id
                    )
                    UNION ALL
                    (select o.serial_nbr,
						   line.descriptions lineName, b.line_id,
	                       b.process_code,
	                       o.wks_visit_date,b.area_code,
                           DATEPART(hh, o.wks_visit_date) groupid
	                       --((datename(hh,o.wks_visit_date)*60 + datename(mi,o.wks_visit_date)) - ({1} - DATEDIFF(DAY, '{2}', o.wks_visit_date) * 24 * 60))/{3} as groupid 
                    from mes_level2_iface.dbo.el as o 
                         LEFT JOIN mes_main.dbo.config_workstation b on o.wks_id = b.wks_id
                         left Join mes_main.dbo.df_lines line on b.line_id = line.line_id
                    where b.process_code in ('QEL','HEL')
                          {4}
                    )
                    UNION ALL
                    (select o.serial_nbr,
						   line.descriptions lineName, b.line_id,
	                       b.process_code,
	                       o.wks_visit_date,b.area_code,
                            DATEPART(hh, o.wks_visit_date) groupid
	                       --((datename(hh,o.wks_visit_date)*60 + datename(mi,o.wks_visit_date)) - ({5} - DATEDIFF(DAY, '{6}', o.wks_visit_date) * 24 * 60))/{7} as groupid 
                    from mes_level2_iface.dbo.iv as o 
                         LEFT JOIN mes_main.dbo.config_workstation b on o.wks_id = b.wks_id
                         left Join mes_main.dbo.df_lines line on b.line_id = line.line_id
                    where b.process_code in ('IV')
                          {8}
                    )
                    UNION ALL
                    (
                    select o.serial_nbr,
						   line.descriptions lineName, b.line_id,
	                       b.process_code,
	                       o.pack_date,b.area_code,
                           DATEPART(hh, o.pack_date) groupid
	                       --((datename(hh,o.pack_date)*60 + datename(mi,o.pack_date)) - ({9} - DATEDIFF(DAY, '{10}', o.pack_date) * 24 * 60))/{11} as groupid 
                    from mes_main.dbo.assembly_status as o 
	                     left join mes_main.dbo.pack_pallets p on o.pallet_nbr = p.pallet_nbr
                         LEFT JOIN mes_main.dbo.config_workstation b on p.wks_id = b.wks_id
                         left Join mes_main.dbo.df_lines line on b.line_id = line.line_id
                    where b.process_code in ('P100') and ISNULL(o.pallet_nbr, '') <> ''
                          {12}
                    )
                    ) as T
                    where ISNULL(T.lineName, '') <> ''
                          {13}
                    group by T.groupid,T.process_code,T.lineName,T.line_id,T.area_code
                    order by groupid 

                    SELECT lineName,line_id,groupid,area.descriptions areaName,area.area_code areacode,

                         max(CASE process_code WHEN 'M10' THEN number ELSE 0 end) M10,

                        max(CASE process_code WHEN 'M15' THEN number ELSE 0 end) M15,
														
						max(CASE process_code WHEN 'QEL' THEN number ELSE 0 end) QEL,

                        max(CASE process_code WHEN 'N30' THEN number ELSE 0 end) N30,

                        max(CASE process_code WHEN 'N40' THEN number ELSE 0 end) N40,

                        max(CASE process_code WHEN 'M45' THEN number ELSE 0 end) M45,

                        max(CASE process_code WHEN 'N50' THEN number ELSE 0 end) N50,

                       -- max(CASE process_code WHEN 'N60' THEN number ELSE 0 end) N60,

                         max(CASE process_code WHEN 'IV' THEN number ELSE 0 end) IV,

                        max(CASE process_code WHEN 'HEL' THEN number ELSE 0 end) HEL,

                        max(CASE process_code WHEN 'P100' THEN number ELSE 0 end) P100

                    FROM #workshopcapacityline li
                    left join mes_main.[dbo].[df_areas] area on li.area_code=area.area_code and area.active_flag=1
                    where area.area_code = '{14}'
                    GROUP BY area.area_code,line_id,groupid, lineName,area.descriptions
                    order by area.area_code,line_id,groupid, lineName,area.descriptions";

                // The begin text lands after -- on one line, so CR and LF are replaced with
                // spaces. A newline there would push the rest of that line into live SQL.
                string commentBegin = Convert.ToString(para.TestTimeBegin.ToString()).Replace("\r", " ").Replace("\n", " ");
                // The arguments fill {0}–{14} in order: sqlWhere for the visit, EL and IV
                // branches, sqlDate for pack, sqlArea for T, and the quoted working code for the
                // area filter.
                sql = string.Format(sqllist, sqlWhere, beginTime, commentBegin, interval, sqlWhere, beginTime, commentBegin, interval, sqlWhere, beginTime, commentBegin, interval, sqlDate, sqlArea, SqlText(working));

                var r = db.DynamicListFromSql(sql);
                return r.ToList();
            }
        }


        /// <summary>
        /// 获取时间
        /// </summary>
        /// <returns></returns>
        public List<dynamic> GetTimes()
        {
            using (var db = new mesModel())
            {
                // Returns the active shifts whose window contains the current time. Begin is
                // today's date plus shift_time, and end is today's date plus end_time, plus one
                // day when is_nextday is 1. For shift 20:00 ending 08:00 with is_nextday 1, at
                // 21:00 it returns today 20:00 and tomorrow 08:00. After midnight that shift's
                // begin falls on the new date, so it no longer matches, and no row or several rows
                // can come back.
                var sql = @"select CONVERT(varchar(11) , getdate(), 121 )+ ' '+shift_time+':00' TestTimeBegin,DATEADD(DAY,CAST(is_nextday as INT), CONVERT(varchar(11) , getdate(), 111 )+ ' '+ end_time+':00') TestTimeEnd from mes_main.dbo.df_shift_type where active_flag=1 and CONVERT(varchar(11) , getdate(), 111 )+ ' '+shift_time+':00' <= getdate() and  getdate() <  DATEADD(DAY,CAST(is_nextday as INT), CONVERT(varchar(11) , getdate(), 111 )+ ' '+ end_time+':00')";

                var list = db.DynamicListFromSql(sql);
                return list.ToList();
            }
        }
    }
}
