/*
 * Counts defects recorded in mes_main per defect type, defect group, process and area, and upserts
 * the totals into mes_report.dbo.daily_defects_record. Construction does all the work: it opens a
 * client for each database, picks a per-production-day or per-shift routine by the profile name,
 * and closes both clients when that routine returns. Each routine runs one grouped query per time
 * window and buffers the rows as DailyDefectsRecord objects. It then looks each one up with a
 * parameterized query and either updates the matched row by its Key or inserts a new one. Failures
 * are logged rather than thrown.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using One;


namespace One.MesReport.Cron
{
    /// <summary>
    /// All work runs in the constructor and no flag guards it, so every instance created performs
    /// one complete count and upsert.
    /// </summary>
    [Apewer.CronAttribute(20)]
    public class 每日各不良数量统计
    {
        
        public 每日各不良数量统计()
        {
            // The report client is nested inside the main client's using block, so both stay open
            // for the whole routine and are disposed in reverse order once it returns, including
            // after a logged failure.
            using (var mesMain = OneSources.MesMain(true))
            {
                using (var mesReport = OneSources.MesReport(true))
                {
                    // The "talbefen" profile counts per shift. Every other profile counts per
                    // production day, with each day starting at workstarttime.
                    if (OneProgram.ProfileName != "talbefen")
                    {
                        this.StatisticalData(mesMain, mesReport);
                    }
                    else
                    {
                        this.StatisticalDataEVLATRO(mesMain, mesReport);
                    }

                }
            }
            
        }

        /// <summary>
        /// Each run recounts yesterday's and today's production days and overwrites their rows.
        /// Repeated runs therefore refresh today's partial count and settle yesterday's final one.
        /// </summary>
        private void StatisticalData(IDbClient main, IDbClient report)
        {
            try
            {
                //默认为昨天
                var defaultTime = DateTime.Now.AddDays(-1);

                // Day boundaries come from the workstarttime setting, defaulting to 08:00:00. With
                // that default, a defect at 07:59 belongs to the previous production day, and one
                // at 08:30 to the current one.
                var startTime = OneProgram.Settings("workstarttime");
                if (startTime.IsEmpty()) startTime = "08:00:00";
                // With both ends cut to midnight the span is one day, so scopeTimes is normally 2.
                // For i = 0 the window runs from yesterday's start time to today's. For i = 1 it
                // runs from today's start time to tomorrow's.
                var thetheEndTime = Convert.ToDateTime(DateTime.Now.ToShortDateString());
                var timedifference = Convert.ToDateTime(defaultTime.ToShortDateString());
                var timeSpan = thetheEndTime.Subtract(timedifference);
                var scopeTimes = timeSpan.Days + 1;
                var dataArray = new List<DailyDefectsRecord>();
                for (int i = 0; i < scopeTimes; i++)
                {
                    // b is the label stored in _date and returned as create_date, while bEnd
                    // serves only as the upper bound of the window.
                    var b = defaultTime.AddDays(i).ToString("yyyy-MM-dd");
                    var bEnd = defaultTime.AddDays(i + 1).ToString("yyyy-MM-dd");
                    // The first branch takes each non-QEL process's description from df_processes
                    // through an inner join, so defects at workstations whose process has no
                    // df_processes row drop out of that branch. The CQEL branch gathers QEL
                    // workstations named with 层压 and all MEL workstations, so MEL defects are
                    // counted under both MEL and CQEL. The DQEL branch takes the other QEL
                    // workstations. Both window bounds are inclusive, and only groups with
                    // active_flag 1 are counted.
                    string sql = $@"
                    select COUNT(a.serial_nbr) as qty,a.defect_type_desc,a.defect_group_desc,a.process_code,a.process_code_desc,a.area_code
                    from
                    (
                        select b.serial_nbr,b.wks_id,e.wks_desc,'{b}' as create_date,e.process_code,f.descriptions as process_code_desc,isnull(c.defect_type_desc,'其它') as defect_type_desc,isnull(d.defect_group_desc,'其它') as defect_group_desc ,e.area_code
			            from mes_main.dbo.defects b
                        left join mes_main.dbo.config_defect_type c on c.defect_type_id = b.defect_type_id
                        left join mes_main.dbo.config_defect_group d on c.defect_group_id = d.defect_group_id
			            inner join mes_main.dbo.config_workstation e on e.wks_id = b.wks_id
                        inner join mes_main.dbo.df_processes f on f.process_code = e.process_code
                        where  d.active_flag = 1  and e.process_code <> 'QEL' and b.create_date>= '{b} {startTime}' and b.create_date<= '{bEnd} {startTime}'
                    ) a
                    group by a.defect_type_desc,a.defect_group_desc,a.process_code,a.process_code_desc,a.area_code
	                UNION
	                select COUNT(a.serial_nbr) as qty,a.defect_type_desc,a.defect_group_desc,a.process_code,a.process_code_desc,a.area_code
                    from
                    (
                        select b.serial_nbr,b.wks_id,e.wks_desc,'{b}' as create_date,'CQEL' as process_code,'层压前EL' as process_code_desc,isnull(c.defect_type_desc,'其它') as defect_type_desc,isnull(d.defect_group_desc,'其它') as defect_group_desc ,e.area_code
			                from mes_main.dbo.defects b
                        --on a.serial_nbr =b.serial_nbr
                        left join mes_main.dbo.config_defect_type c
                        on c.defect_type_id = b.defect_type_id
                        left join mes_main.dbo.config_defect_group d
                        on c.defect_group_id = d.defect_group_id
			                inner join mes_main.dbo.config_workstation e
			                on e.wks_id = b.wks_id
                        where  d.active_flag = 1  and ((e.process_code = 'QEL' and e.wks_desc like '%层压%') or e.process_code = 'MEL') and b.create_date>= '{b} {startTime}' and b.create_date<= '{bEnd} {startTime}'
                    ) a
                    group by a.defect_type_desc,a.defect_group_desc,a.process_code,a.process_code_desc,a.area_code
	                UNION
	                select COUNT(a.serial_nbr) as qty,a.defect_type_desc,a.defect_group_desc,a.process_code,a.process_code_desc,a.area_code
                    from
                    (
                        select b.serial_nbr,b.wks_id,e.wks_desc,'{b}' as create_date,'DQEL' as process_code,'叠层前EL' as process_code_desc,isnull(c.defect_type_desc,'其它') as defect_type_desc,isnull(d.defect_group_desc,'其它') as defect_group_desc ,e.area_code
			                from mes_main.dbo.defects b
                          --on a.serial_nbr =b.serial_nbr
                        left join mes_main.dbo.config_defect_type c
                        on c.defect_type_id = b.defect_type_id
                        left join mes_main.dbo.config_defect_group d
                        on c.defect_group_id = d.defect_group_id
			                inner join mes_main.dbo.config_workstation e
			                on e.wks_id = b.wks_id
                        where  d.active_flag = 1  and e.process_code = 'QEL' and e.wks_desc not like '%层压%' and b.create_date>= '{b} {startTime}' and b.create_date<= '{bEnd} {startTime}'
                    ) a
                    group by a.defect_type_desc,a.defect_group_desc,a.process_code,a.process_code_desc,a.area_code
	                --UNION
	                --select COUNT(a.serial_nbr) as qty,a.defect_type_desc,a.defect_group_desc,a.process_code,a.process_code_desc,a.area_code
                    --from
                    --(
                        --select b.serial_nbr,b.wks_id,e.wks_desc,'{b}' as create_date,'QEL' as process_code,'QEL' as process_code_desc,isnull(c.defect_type_desc,'其它') as defect_type_desc,isnull(d.defect_group_desc,'其它') as defect_group_desc ,e.area_code
			                --from mes_main.dbo.defects b
                        --left join mes_main.dbo.config_defect_type c
                        --on c.defect_type_id = b.defect_type_id
                        --left join mes_main.dbo.config_defect_group d
                        --on c.defect_group_id = d.defect_group_id
			                --inner join mes_main.dbo.config_workstation e
			                --on e.wks_id = b.wks_id
                        --where  d.active_flag = 1  and e.process_code = 'QEL' and e.wks_desc not like '%叠层%' and e.wks_desc not like '%层压%' and b.create_date>= '{b} {startTime}' and b.create_date<= '{bEnd} {startTime}'
                    --) a
                    --group by a.defect_type_desc,a.defect_group_desc,a.process_code,a.process_code_desc,a.area_code

					";

                    //插入库
                    using (var dt = main.Query(sql, null))
                    {
                        // Rows are only buffered here. Writes begin after both days have been
                        // queried, so an exception in either query writes nothing to the report
                        // table.
                        var rows = dt.Rows;
                        if (rows > 0)
                        {
                            for (int row = 0; row < rows; row++)
                            {
                                var record = new DailyDefectsRecord();

                                record.AreaCode = dt.Text(row,"area_code");
                                record.Qty =  dt.Int64(row, "qty");//此条件下该不良总数
                                record.Date = b;//b代表日期
                                // Time holds the configured day start, and shift_type is not
                                // assigned on this path.
                                record.Time = startTime;
                                record.DefectGroupDesc = dt.Text(row, "defect_group_desc");
                                record.DefectTypeDesc = dt.Text(row, "defect_type_desc");
                                record.ProcessCode = dt.Text(row, "process_code");
                                record.ProcessCodeDesc = dt.Text(row, "process_code_desc");
                                dataArray.Add(record);
                            }
                        }
                    }
                }

                if (dataArray.Count > 0)
                {
                    var updateNumber = 0;
                    var insertNumber = 0;
                    foreach (var record in dataArray)
                    {
                        // An existing row is matched on date, area, defect group, defect type
                        // description and process code.
                        var se = "select * from mes_report.dbo.daily_defects_record where _date=@date and _areacode=@area_code and _defect_group_desc=@defect_group_desc and _defect_type_desc =@defect_type_desc and _process_code=@process_code";
                        // Null fields are sent as empty strings because a SqlParameter whose value
                        // is null is treated by ADO.NET as not supplied. The key omits shift, so
                        // any row with the same date, area, group, type and process matches.
                        var parameters = new IDataParameter[]
                        {
                            new SqlParameter("@date", record.Date ?? ""),
                            new SqlParameter("@area_code", record.AreaCode ?? ""),
                            new SqlParameter("@defect_group_desc", record.DefectGroupDesc ?? ""),
                            new SqlParameter("@defect_type_desc", record.DefectTypeDesc ?? ""),
                            new SqlParameter("@process_code", record.ProcessCode ?? ""),
                        };
                        // Only the first match is used. Its Key is copied so Update overwrites
                        // that row, and any other rows with the same key values stay unchanged.
                        var existing = report.Query<DailyDefectsRecord>(se, parameters);
                        if (existing.Length > 0)
                        {
                            record.Key = existing[0].Key;
                            // 更新
                            var result = report.Update(record);
                         

                            // A non-empty result is an error message. The record is logged and
                            // skipped, and the remaining records are still processed.
                            if (result.NotEmpty())
                            {
                                Apewer.Logger.Write(this, "更新失败" + result);
                            }
                            else
                            {
                                updateNumber = updateNumber + 1;
                            }
                        }
                        else
                        {
                            // 插入
                            var result = report.Insert(record);
                            if (result.NotEmpty())
                            {
                                Apewer.Logger.Write(this, "插入失败" + result);
                            }
                            else
                            {
                                insertNumber = insertNumber + 1;
                            }
                        }
                    }
                    // The summary is written only when the queries produced rows. Its total
                    // includes records whose write failed, so inserts plus updates can be smaller
                    // than it.
                    Apewer.Logger.Write(this, $"daily_defects_record保存 {dataArray.Count} 条记录，插入 {insertNumber} 条，更新 {updateNumber} 条。");
                }



            }
            catch (Exception exception)
            {
                // Any exception ends the routine and only its message is logged. Records upserted
                // earlier in the loop stay written, and the constructor returns normally, closing
                // both clients.
                Apewer.Logger.Write(this, exception.Message);
            }
        }
        /// <summary>
        /// Counts the current shift only, as given by Period.Shift(), and upserts one row per date,
        /// shift, area, defect group, defect type and process.
        /// </summary>
        private void StatisticalDataEVLATRO(IDbClient main, IDbClient report)
        {
            try
            {
                var dataArray = new List<DailyDefectsRecord>();

                // The stored date and time come from BeginDateTime, so a shift running past
                // midnight is filed under the date it began on. BeginLucid and EndLucid bound the
                // defect query.
                var period = Period.Shift();

                var systemdate = period.BeginDateTime.ToString("yyyy-MM-dd");
                var systemtime = period.BeginDateTime.ToString("HH:mm:ss");
                // shiftName becomes shift_type and forms part of the match key below, so each
                // shift of a date keeps its own set of rows.
                var shifttype = period.shiftName;
                
                
                    // Same three-branch grouping as the production-day routine, but only one
                    // window is queried. create_date carries the shift's begin date instead of a
                    // per-day label.
                    string sql = $@"
                    select COUNT(a.serial_nbr) as qty,a.defect_type_desc,a.defect_group_desc,a.process_code,a.process_code_desc,a.area_code
                    from
                    (
                        select b.serial_nbr,b.wks_id,e.wks_desc,'{systemdate}' as create_date,e.process_code,f.descriptions as process_code_desc,isnull(c.defect_type_desc,'其它') as defect_type_desc,isnull(d.defect_group_desc,'其它') as defect_group_desc ,e.area_code
			            from mes_main.dbo.defects b
                        left join mes_main.dbo.config_defect_type c on c.defect_type_id = b.defect_type_id
                        left join mes_main.dbo.config_defect_group d on c.defect_group_id = d.defect_group_id
			            inner join mes_main.dbo.config_workstation e on e.wks_id = b.wks_id
                        inner join mes_main.dbo.df_processes f on f.process_code = e.process_code
                        where  d.active_flag = 1  and e.process_code <> 'QEL' and b.create_date>= '{period.BeginLucid}' and b.create_date<= '{period.EndLucid}'
                    ) a
                    group by a.defect_type_desc,a.defect_group_desc,a.process_code,a.process_code_desc,a.area_code
	                UNION
	                select COUNT(a.serial_nbr) as qty,a.defect_type_desc,a.defect_group_desc,a.process_code,a.process_code_desc,a.area_code
                    from
                    (
                        select b.serial_nbr,b.wks_id,e.wks_desc,'{systemdate}' as create_date,'CQEL' as process_code,'层压前EL' as process_code_desc,isnull(c.defect_type_desc,'其它') as defect_type_desc,isnull(d.defect_group_desc,'其它') as defect_group_desc ,e.area_code
			                from mes_main.dbo.defects b
                        --on a.serial_nbr =b.serial_nbr
                        left join mes_main.dbo.config_defect_type c
                        on c.defect_type_id = b.defect_type_id
                        left join mes_main.dbo.config_defect_group d
                        on c.defect_group_id = d.defect_group_id
			                inner join mes_main.dbo.config_workstation e
			                on e.wks_id = b.wks_id
                        where  d.active_flag = 1  and ((e.process_code = 'QEL' and e.wks_desc like '%层压%') or e.process_code = 'MEL') and b.create_date>= '{period.BeginLucid}' and b.create_date<= '{period.EndLucid}'
                    ) a
                    group by a.defect_type_desc,a.defect_group_desc,a.process_code,a.process_code_desc,a.area_code
	                UNION
	                select COUNT(a.serial_nbr) as qty,a.defect_type_desc,a.defect_group_desc,a.process_code,a.process_code_desc,a.area_code
                    from
                    (
                        select b.serial_nbr,b.wks_id,e.wks_desc,'{systemdate}' as create_date,'DQEL' as process_code,'叠层前EL' as process_code_desc,isnull(c.defect_type_desc,'其它') as defect_type_desc,isnull(d.defect_group_desc,'其它') as defect_group_desc ,e.area_code
			                from mes_main.dbo.defects b
                          --on a.serial_nbr =b.serial_nbr
                        left join mes_main.dbo.config_defect_type c
                        on c.defect_type_id = b.defect_type_id
                        left join mes_main.dbo.config_defect_group d
                        on c.defect_group_id = d.defect_group_id
			                inner join mes_main.dbo.config_workstation e
			                on e.wks_id = b.wks_id
                        where  d.active_flag = 1  and e.process_code = 'QEL' and e.wks_desc not like '%层压%' and b.create_date>= '{period.BeginLucid}' and b.create_date<= '{period.EndLucid}'
                    ) a
                    group by a.defect_type_desc,a.defect_group_desc,a.process_code,a.process_code_desc,a.area_code
	                --UNION
	                --select COUNT(a.serial_nbr) as qty,a.defect_type_desc,a.defect_group_desc,a.process_code,a.process_code_desc,a.area_code
                    --from
                    --(
                        --select b.serial_nbr,b.wks_id,e.wks_desc,'{systemdate}' as create_date,'QEL' as process_code,'QEL' as process_code_desc,isnull(c.defect_type_desc,'其它') as defect_type_desc,isnull(d.defect_group_desc,'其它') as defect_group_desc ,e.area_code
			                --from mes_main.dbo.defects b
                        --left join mes_main.dbo.config_defect_type c
                        --on c.defect_type_id = b.defect_type_id
                        --left join mes_main.dbo.config_defect_group d
                        --on c.defect_group_id = d.defect_group_id
			                --inner join mes_main.dbo.config_workstation e
			                --on e.wks_id = b.wks_id
                        --where  d.active_flag = 1  and e.process_code = 'QEL' and e.wks_desc not like '%叠层%' and e.wks_desc not like '%层压%' and b.create_date>= '{period.BeginLucid}' and b.create_date<= '{period.EndLucid}'
                    --) a
                    --group by a.defect_type_desc,a.defect_group_desc,a.process_code,a.process_code_desc,a.area_code

					";

                    //插入库
                    using (var dt = main.Query(sql, null))
                    {
                        // Every row of this single query is tagged with the same date, begin time
                        // and shift name taken from the period.
                        var rows = dt.Rows;
                        if (rows > 0)
                        {
                            for (int row = 0; row < rows; row++)
                            {
                                var record = new DailyDefectsRecord();
                                
                                record.AreaCode = dt.Text(row, "area_code");
                                record.Qty = dt.Int64(row, "qty");//此条件下该不良总数
                                record.Date = systemdate;
                                record.Time = systemtime;
                                record.shift_type = shifttype;
                                record.DefectGroupDesc = dt.Text(row, "defect_group_desc");
                                record.DefectTypeDesc = dt.Text(row, "defect_type_desc");
                                record.ProcessCode = dt.Text(row, "process_code");
                                record.ProcessCodeDesc = dt.Text(row, "process_code_desc");
                                dataArray.Add(record);
                            }
                        }
                    }
                

                if (dataArray.Count > 0)
                {
                    var updateNumber = 0;
                    var insertNumber = 0;
                    foreach (var record in dataArray)
                    {
                        // The key adds _shift_type to date, area, defect group, defect type and
                        // process code. Rerunning for the same date and shift name therefore
                        // updates those rows in place instead of adding new ones.
                        var se = "select * from mes_report.dbo.daily_defects_record where _date=@date and _shift_type=@shift_type and _areacode=@area_code and _defect_group_desc=@defect_group_desc and _defect_type_desc =@defect_type_desc and _process_code=@process_code";
                        var parameters = new IDataParameter[]
                        {
                            new SqlParameter("@date", record.Date ?? ""),
                            new SqlParameter("@shift_type", record.shift_type ?? ""),
                            new SqlParameter("@area_code", record.AreaCode ?? ""),
                            new SqlParameter("@defect_group_desc", record.DefectGroupDesc ?? ""),
                            new SqlParameter("@defect_type_desc", record.DefectTypeDesc ?? ""),
                            new SqlParameter("@process_code", record.ProcessCode ?? ""),
                        };
                        var existing = report.Query<DailyDefectsRecord>(se, parameters);
                        if (existing.Length > 0)
                        {
                            // Copying the first match's Key makes Update target that existing row.
                            // Other rows with the same key values are not touched.
                            record.Key = existing[0].Key;
                            // 更新
                            var result = report.Update(record);


                            // A non-empty result is an error message. The record is logged and the
                            // loop moves on.
                            if (result.NotEmpty())
                            {
                                Apewer.Logger.Write(this, "更新失败" + result);
                            }
                            else
                            {
                                updateNumber = updateNumber + 1;
                            }
                        }
                        else
                        {
                            // 插入
                            var result = report.Insert(record);
                            if (result.NotEmpty())
                            {
                                Apewer.Logger.Write(this, "插入失败" + result);
                            }
                            else
                            {
                                insertNumber = insertNumber + 1;
                            }
                        }
                    }
                    // Written only when the shift query returned rows. Failed records are counted
                    // in the total but in neither the inserts nor the updates.
                    Apewer.Logger.Write(this, $"daily_defects_record保存 {dataArray.Count} 条记录，插入 {insertNumber} 条，更新 {updateNumber} 条。");
                }



            }
            catch (Exception exception)
            {
                // Any exception ends this routine with only its message logged. Records already
                // upserted stay written, and the constructor still closes both clients.
                Apewer.Logger.Write(this, exception.Message);
            }
        }

    }
}
