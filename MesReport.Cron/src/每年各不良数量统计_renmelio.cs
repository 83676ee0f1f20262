/*
 * Backfills per-day defect counts from the mes_main defects table into
 * mes_report.dbo.daily_defects_record, covering each production day from the first day of last
 * year through today. The constructor opens a OneAccessor on mes_main and an Accessor on
 * mes_report, then runs StatisticalData, and a static flag stops later instances in the same
 * process from running it again. StatisticalData queries every day first and holds all result rows
 * in memory. It then upserts them one at a time, keyed on date, defect type, process, area and
 * defect group. Dispose releases both accessors.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using One;

namespace One.MesReport.Cron
{
    public class 每年各不良数量统计_renmelio:IDisposable
    {
        private OneAccessor _mesMain;
        private Accessor _mesReport;
        /// <summary>
        /// Shared by all instances. Once it is set, later constructors return before creating
        /// accessors, so those instances leave both accessor fields null.
        /// </summary>
        private static bool pass;

        public void Dispose()
        {
            RuntimeUtility.Dispose(_mesMain);
            RuntimeUtility.Dispose(_mesReport);
        }

        public 每年各不良数量统计_renmelio()
        {
            if (pass) return;
            _mesMain = new One.MesMain.Accessor();
            _mesReport = new Accessor();
            // StatisticalData catches and logs its own exceptions, so pass is set even when the
            // backfill fails partway, and no later instance in this process runs it again.
            StatisticalData();
            pass = true;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal in the lookup
        /// below. A null passes through as null, and string concatenation then renders it as
        /// nothing between the quotes.
        /// </summary>
        private static string QuoteText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private void StatisticalData()
        {
            try
            {
                // Only the year number of one year ago is kept, so the range always starts on the
                // first day of last year, whatever today's month and day are.
                var year = DateTime.Now.AddYears(-1).Year;
                //默认的开始时间
                var theStartTime = Convert.ToDateTime(year + "-" + "01" + "-01");
                // workstarttime is the clock time at which a production day begins. Each day's
                // window runs from this time on day b to the same time on the next day, and both
                // bounds are inclusive.
                var startTime = OneProgram.Settings("workstarttime");
                if (startTime.IsEmpty()) startTime = "08:00:00";
                // Both ends are cut to midnight so Subtract yields whole days, and adding one
                // includes today. Example: on the 10th day of this year, after a 365-day last
                // year, the span is 374 days and the loop runs 375 times. The last window reaches
                // into tomorrow's start time.
                var thetheEndTime = Convert.ToDateTime(DateTime.Now.ToShortDateString());
                var timedifference = Convert.ToDateTime(theStartTime.ToShortDateString());
                var timeSpan = thetheEndTime.Subtract(timedifference);
                var scopeTimes = timeSpan.Days + 1;
                var dataArray = new List<DailyDefectsRecord>();
                for (int i = 0; i < scopeTimes; i++)
                {
                    // b is the production-day label that gets stored, and bEnd, the following
                    // calendar day, serves only as the upper bound of the window.
                    var b = theStartTime.AddDays(i).ToString("yyyy-MM-dd");
                    var bEnd = theStartTime.AddDays(i + 1).ToString("yyyy-MM-dd");
                    // Three grouped branches are merged with UNION. Processes other than QEL keep
                    // their own code and description. QEL workstations whose description contains
                    // 层压, together with every MEL workstation, are relabelled CQEL. The remaining
                    // QEL workstations become DQEL. MEL defects therefore appear both under MEL
                    // and under CQEL. Missing type or group descriptions fall back to 其它, and only
                    // groups with active_flag 1 are counted.
                    string sql = $@"
                    select COUNT(a.serial_nbr) as qty,a.defect_type_desc,a.defect_group_desc,a.process_code,a.process_code_desc,a.area_code
                    from
                    (
                        select b.serial_nbr,b.wks_id,e.wks_desc,'{b}' as create_date,e.process_code,b.process_code_desc,isnull(c.defect_type_desc,'其它') as defect_type_desc,isnull(d.defect_group_desc,'其它') as defect_group_desc ,e.area_code
			                from mes_main.dbo.defects b
                        --on a.serial_nbr =b.serial_nbr
                        left join mes_main.dbo.config_defect_type c
                        on c.defect_type_id = b.defect_type_id
                        left join mes_main.dbo.config_defect_group d
                        on c.defect_group_id = d.defect_group_id
			                inner join mes_main.dbo.config_workstation e
			                on e.wks_id = b.wks_id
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
                    using (var dt = _mesMain.Query(sql))
                    {
                        // Rows are only buffered here and nothing is written yet, so an exception
                        // while querying any day leaves the report table untouched.
                        var rows = dt.Rows;
                        if (rows > 0)
                        {
                            for (int row = 0; row < rows; row++)
                            {
                                var record = new DailyDefectsRecord();

                                record.AreaCode = dt.Text(row, "area_code");
                                record.Qty = dt.Int64(row, "qty");//此条件下该不良总数
                                record.Date = b;//b代表日期
                                // Time stores the configured day start rather than a defect time,
                                // so every row of a run carries the same value.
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
                        // Matches on date, defect type, process, area code and defect group, so
                        // the backfill overwrites the existing row for that combination.
                        var se = "select * from mes_report.dbo.daily_defects_record where _date='" + QuoteText(record.Date) + "' and _defect_type_desc ='" + QuoteText(record.DefectTypeDesc) + "' and _process_code='" + QuoteText(record.ProcessCode) + "' and _areacode='" + QuoteText(record.AreaCode) + "' and _defect_group_desc='" + QuoteText(record.DefectGroupDesc) + "'";
                        // The lookup ignores ProcessCodeDesc and Time, so a row differing only in
                        // those is still treated as the same combination.
                        var existing = _mesReport.Query<DailyDefectsRecord>(se);
                        if (existing.Length > 0)
                        {
                            // The first match's Key is copied onto the new record so Update
                            // overwrites that row instead of adding another. Any further matches
                            // are left as they are.
                            record.Key = existing[0].Key;
                            // 更新
                            var result = _mesReport.Update(record);


                            // Update and Insert report failure as a non-empty message rather than
                            // an exception, so a failed record is logged and the loop continues
                            // with the next one.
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
                            var result = _mesReport.Insert(record, true);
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
                    // Logged only when the queries produced at least one row. Failed records count
                    // toward the total but toward neither inserts nor updates.
                    Apewer.Logger.Write(this, $"daily_defects_record保存 {dataArray.Count} 条记录，插入 {insertNumber} 条，更新 {updateNumber} 条。");
                }



            }
            catch (Exception exception)
            {
                // Any exception, whether from a query or an upsert, ends the whole backfill here.
                // Records upserted before it stay written, and only the message is logged.
                Apewer.Logger.Write(this, exception.Message);
            }
        }
    }
}
