/*
 * Copies line-welder readings from the EAP table DataLineWelder into an hourly report table, one
 * row per equipment code and hour. The constructor does all the work: it opens both databases,
 * keeps them in fields and calls Sync() until it returns false. Sync() finds the hour to resume
 * from and calls Sync(DateTime) for that hour, for following hours and sometimes for the hour
 * before. For each hour, Fetch and PreFetch read source rows, Load and PreLoad read or create
 * report rows, Merge copies counters and status into them, Save writes them back, and Clear
 * deletes the hour's rows whose Id is 0. Codes containing W1L1 take OkQty and NgQty by subtracting
 * an earlier cumulative reading; other codes read them from the source's H0 to H23 columns.
 */
using Apewer;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

using One;
using One.MesReport.Device;

using Log = Apewer.Logger;

using SqlClient = Apewer.Source.SqlClient;
using Table = Apewer.Source.TableAttribute;

namespace One.MesReport.Cron.Device
{
    [Apewer.Cron(60)]
    public class 润达小牛串焊机
    {
        //构造函数
        public 润达小牛串焊机()
        {
            // The job does nothing unless the active profile is "bravotec" and an EAP source is
            // configured.
            if (OneProgram.ProfileName != "bravotec") return;
            if (!OneSources.ContainsEAP) return;
            using (Apewer.Source.IDbClient reportDB = OneSources.MesReport(true))
            using (Apewer.Source.IDbClient eapDB = OneSources.EAP(true))
            {
                // The EAP client is cast to SqlClient to list its tables, so a client of another
                // type throws InvalidCastException here.
                var tables = ((SqlClient)eapDB).TableNames();

                // Without a DataLineWelder table in the EAP database there is nothing to copy, so
                // the job ends before any sync.
                if (tables.IndexOf("DataLineWelder") < 0) return;

                // Both clients are usable only inside these using blocks, so every method that
                // reads ReportDB or EapDB must run within the Sync loop below.
                this.ReportDB = reportDB;
                this.EapDB = eapDB;
                while (this.Sync()) ;
            }
        }

        /// <summary>
        /// Report database client, assigned by the constructor for the length of its Sync loop.
        /// </summary>
        private Apewer.Source.IDbClient ReportDB;

        /// <summary>
        /// EAP source database client, assigned by the constructor together with ReportDB.
        /// </summary>
        private Apewer.Source.IDbClient EapDB;

        //Device_LineWelder_RD数据库表名
        private string SrcTable = Apewer.Source.TableAttribute.Parse<LineWelderRDData>(true).Name;

        //DeviceLineWelderRDMother数据库表名
        private string DstTable = Apewer.Source.TableAttribute.Parse<LineWelderRD>(true).Name;

        //同步
        private bool Sync()
        {
            // GetHour throws when DataLineWelder has no row newer than the stored Id, which ends
            // the constructor's loop with an exception.
            DateTime beginHour = GetHour();

            //同步开始时间的那1小时内的数据
            var currentCount = Sync(beginHour);

            // If the resume hour saved nothing, the pass stops and no other hour is touched.
            if (currentCount < 1) return false;

            // Lucid formats the hour for the log entry.
            Log.Write(this, $"已同步当前小时的 {currentCount} 行记录。", beginHour.Lucid(true, true, false, true));

            //循环同步后面的小时
            var begin = beginHour;
            // Counts how many consecutive following hours had data; it decides the return value
            // below.
            var nextCount = 0;
            // Walks forward at most 24 hours and stops at the first hour that saves nothing. For
            // example, a resume hour of 09:00 with data up to 12:00 syncs 10:00, 11:00 and 12:00,
            // leaves nextCount at 3 and returns false.
            for (int h = 0; h <= 23; h++)
            {
                begin = begin.AddHours(1);
                var count = Sync(begin);
                if (count < 1) break;
                nextCount++;
                Log.Write(this, $"已同步后一小时的 {count} 行记录。", begin.Lucid(true, true, false, true));
            }

            //nextCount 为 24。说明检测到了一天的数据，此时应该继续开始下一天的数据。
            if (nextCount > 23) return true;

            //非0说明检测到了下1小时的数据，OEE数据计算有间隔。等待下一次才开始计算下1小时的数据
            if (nextCount > 0) return false;

            //读取上一小时表
            var prevhour = beginHour.AddHours(-1);
            // The previous hour is synced again only when no following hour had data.
            var prevCount = Sync(prevhour);
            if (prevCount > 0) Log.Write(this, $"已同步前一小时的 {prevCount} 行记录。", prevhour.Lucid(true, true, false, true));
            return false;
        }

        /// <summary>
        /// Returns the number of report rows saved for the hour starting at begin, or 0 when the
        /// run is breaking or the hour has no source data.
        /// </summary>
        private int Sync(DateTime begin)
        {
            // The breaking flag is checked before and after the fetch, so a stopping run writes
            // nothing for this hour.
            if (Program.CronBreaking) return 0;

            //从 Device_LineWelder_RD 表中获取数据。
            var srcs = Fetch(begin);
            // Nulls are dropped because Merge and the W1L1 checks below dereference every entry.
            srcs = srcs.FindAll(x => x != null);

            DateTime beginPrevHour = begin.AddHours(-1);
            // Stays empty unless this hour has W1L1 codes, in which case Merge keeps the raw W1L1
            // counters.
            List<LineWelderRDData> presrcs = new List<LineWelderRDData>();
            presrcs = presrcs.FindAll(x => x != null);

            //原始数据为空，无需处理。
            if (srcs.IsEmpty()) return 0;

            //检查中断。
            if (Program.CronBreaking) return 0;

            //给前一小时的数据赋值
            if (srcs.Find(x => x.EquipmentCode.Contains("W1L1")) != null)
            {
                // Counts the extra hours stepped back; with the condition number <= 23 the loop
                // runs at most 24 times.
                int number = 0;
                // Starts from the hour just before begin.
                presrcs = PreFetch(beginPrevHour);
                // Steps back one hour at a time, at most 25 hours in all, until every W1L1 code
                // has a reading with nonzero OkQty. Codes without one keep the raw counters in
                // Merge.
                while (srcs.Any(s => s.EquipmentCode.Contains("W1L1") && !presrcs.Exists(p => p.EquipmentCode == s.EquipmentCode)) && number <= 23)
                {
                    // Each step moves one more hour into the past.
                    beginPrevHour = beginPrevHour.AddHours(-1);
                    // Only codes not yet found are added, so each code keeps its most recent
                    // earlier reading.
                    presrcs.AddRange(PreFetch(beginPrevHour).FindAll(p => !presrcs.Exists(q => q.EquipmentCode == p.EquipmentCode)));
                    number++;
                }
            }

                //从 Device_LineWelder_RDMother 表中获取全部当前小时的记录。
                var dsts = Load(begin, srcs.Select(x => x.EquipmentCode).ToArray());

            // Holds every report row of the previous hour, which Merge matches by code.
            LineWelderRD[] predsts = PreLoad(begin, srcs.Select(x => x.EquipmentCode).ToArray());

            //合并原始数据和目标数据。
            Merge(srcs, presrcs.ToArray(), dsts, predsts, begin);

            //保存目标数据。
            var saveCount = Save(dsts);

            //清除不匹配的数据。
            Clear(begin);

            // A value of 0 ends both loops in Sync().
            return saveCount;
        }

        /// <summary>
        /// Returns the start of the hour that holds the earliest source row not yet copied, or of
        /// the first source row when the report table is empty.
        /// </summary>
        private DateTime GetHour()
        {
            //获取最后同步的Id
            var latestId = OneExtensions.Int64(OneExtensions.Cell(ReportDB, $"select max(Id) from {DstTable}"));
            // Merge copies the source Id into each report row, so the largest stored Id marks how
            // far copying has reached.
            if (latestId > 0)
            {
                // For example, if the largest stored Id is 5000 and the earliest newer row was
                // created at 09:37:12, the result is 09:00:00.
                using (var query = EapDB.Query($"select min(CreateTime) from DataLineWelder where Id >'{latestId}'"))
                {
                    if (!query.Success) throw new SqlException(query);
                    var firstTime = query.DateTime();
                    // No newer source row is treated as an error instead of a no-op.
                    if (!firstTime) throw new Exception("表 eap_app.DataLineWelder 中无数据。");
                    var hourTime = firstTime.Value;
                    // Minutes, seconds and milliseconds are cut so the result is the start of the
                    // hour.
                    return new DateTime(hourTime.Year, hourTime.Month, hourTime.Day, hourTime.Hour, 0, 0, 0);
                }
            }
            else
            {
                // An empty report table starts from the very first source row.
                using (var query = EapDB.Query($"select min(CreateTime) from DataLineWelder"))
                {
                    if (!query.Success) throw new SqlException(query);
                    var firstTime = query.DateTime();
                    if (!firstTime) throw new Exception("表 eap_app.DataLineWelder 中无数据。");
                    var hourTime = firstTime.Value;
                    return new DateTime(hourTime.Year, hourTime.Month, hourTime.Day, hourTime.Hour, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Returns the newest source row of each equipment code within the hour, using two queries
        /// for the two kinds of code.
        /// </summary>
        private LineWelderRDData[] Fetch(DateTime beginHour)
        {
            // Rows are taken from the half-open window begin <= CreateTime < begin + 1 hour.
            string begin = beginHour.Lucid(), end = beginHour.AddHours(1).Lucid();
            List<LineWelderRDData> data = new List<LineWelderRDData>();
            // Non-W1L1 codes: the row with the largest CreateTime per code, joined to the device
            // caption and the machine-state description.
            var sql = @"
select c.Caption as EquipmentName, d.StateCode as StatusCode, d.MesCodeDesp as StatusName, b.*
from (
	select EquipmentCode, max(CreateTime) as ReadTime
	from DataLineWelder
	where CreateTime >= '" + begin + "' and CreateTime < '" + end + @"' and EquipmentCode not like '%W1L1%'
	group by EquipmentCode
) a
left join DataLineWelder b on a.EquipmentCode = b.EquipmentCode and a.ReadTime = b.CreateTime
left join Device c on c.Code = a.EquipmentCode
left join DeviceStateDetail d on b.MachineState = d.StateCode
";
            using (var query = EapDB.Query(sql))
            {
                if (!query.Success)
                    throw new SqlException(query);

                if (query.Rows > 0)
                {
                    foreach (var m in query.Fill<LineWelderRDData>())
                    {
                        data.Add(m);
                    }
                }
            }

            // W1L1 codes: the same, but rows with OkQty 0 are excluded, so the newest nonzero
            // reading is used.
            var sql2 = @"
select c.Caption as EquipmentName, d.StateCode as StatusCode, d.MesCodeDesp as StatusName, b.*
from (
	select EquipmentCode, max(CreateTime) as ReadTime
	from DataLineWelder
	where CreateTime >= '" + begin + "' and CreateTime < '" + end + @"' and EquipmentCode like '%W1L1%' and OkQty !=0
	group by EquipmentCode
) a
left join DataLineWelder b on a.EquipmentCode = b.EquipmentCode and a.ReadTime = b.CreateTime
left join Device c on c.Code = a.EquipmentCode
left join DeviceStateDetail d on b.MachineState = d.StateCode
";
            using (var query = EapDB.Query(sql2))
            {
                if (!query.Success)
                    throw new SqlException(query);

                if (query.Rows > 0)
                {
                    foreach (var m in query.Fill<LineWelderRDData>())
                    {
                        data.Add(m);
                    }
                }
            }

            // Non-W1L1 rows come first, then W1L1 rows.
            return data.ToArray();
        }

        /// <summary>
        /// Same query as the W1L1 part of Fetch, for any hour. It returns a List so Sync can append
        /// results from earlier hours.
        /// </summary>
        private List<LineWelderRDData> PreFetch(DateTime beginHour)
        {
            string begin = beginHour.Lucid(), end = beginHour.AddHours(1).Lucid();
            List<LineWelderRDData> data = new List<LineWelderRDData>();
            var sql = @"
select c.Caption as EquipmentName, d.StateCode as StatusCode, d.MesCodeDesp as StatusName, b.*
from (
	select EquipmentCode, max(CreateTime) as ReadTime
	from DataLineWelder
	where CreateTime >= '" + begin + "' and CreateTime < '" + end + @"' and EquipmentCode like '%W1L1%' and OkQty !=0
	group by EquipmentCode
) a
left join DataLineWelder b on a.EquipmentCode = b.EquipmentCode and a.ReadTime = b.CreateTime
left join Device c on c.Code = a.EquipmentCode
left join DeviceStateDetail d on b.MachineState = d.StateCode
";
            using (var query = EapDB.Query(sql))
            {
                if (!query.Success)
                    throw new SqlException(query);

                if (query.Rows > 0)
                {
                    foreach (var m in query.Fill<LineWelderRDData>())
                    {
                        data.Add(m);
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Returns one report row per code for the hour, in the order of codes, creating missing
        /// rows in the database first.
        /// </summary>
        private LineWelderRD[] Load(DateTime begin, params string[] codes)
        {
            if (codes.IsEmpty()) return new LineWelderRD[0];
            // All report rows of the hour are loaded and then matched by code in memory.
            var sql = $"select * from {DstTable} where _year = {begin.Year} and _month = {begin.Month} and _day = {begin.Day} and _hour = {begin.Hour}";
            List<LineWelderRD> buffer = new List<LineWelderRD>();
            using (var query = ReportDB.Query(sql))
            {
                if (!query.Success) throw new SqlException(query);
                // ToDictionary throws ArgumentException if two rows of the hour share a Code.
                var dictionary = query.Fill<LineWelderRD>().ToDictionary(x => x.Code);
                for (int i = 0; i < codes.Length; i++)
                {
                    var coded = codes[i];
                    // An existing row is reused, so running the same hour again updates its row
                    // and adds no new one.
                    if (dictionary.TryGetValue(coded, out var record)) buffer.Add(dictionary[coded]);
                    else
                    {
                        // A missing row is inserted at once, so the later Update in Save has a row
                        // to change.
                        record = new LineWelderRD();
                        record.Code = codes[i];
                        record.Year = begin.Year;
                        record.Month = begin.Month;
                        record.Day = begin.Day;
                        record.Hour = begin.Hour;
                        // Read, ReadLucid and ReadDT start as the current time; Merge replaces
                        // them with the source row's CreateTime.
                        record.Read = DateTime.Now.Stamp();
                        record.ReadLucid = DateTime.Now.Lucid();
                        record.ReadDT = DateTime.Now;
                        record.CreateTime = DateTime.Now;
                        record.UpdateTime = DateTime.Now;
                        var insertError = ReportDB.Insert(record);
                        if (insertError.NotEmpty()) throw new SqlException(insertError);
                        buffer.Add(record);
                    }
                }
            }
            return buffer.ToArray();
        }

        /// <summary>
        /// Returns every report row of the hour before begin; codes is only checked for emptiness
        /// and does not filter the rows.
        /// </summary>
        private LineWelderRD[] PreLoad(DateTime begin, params string[] codes)
        {

            if (codes.IsEmpty()) return new LineWelderRD[0];
            List<LineWelderRD> buffer = new List<LineWelderRD>();
            var beginPrevHour = begin.AddHours(-1);
            var preSql = $"select * from {DstTable} where _year = {beginPrevHour.Year} and _month = {beginPrevHour.Month} and _day = {beginPrevHour.Day} and _hour = {beginPrevHour.Hour}";
            using (var query = ReportDB.Query(preSql))
            {
                if (!query.Success) throw new SqlException(query);
                var tmp = query.Fill<LineWelderRD>();
                if (tmp.Length != 0)
                {
                    foreach (var record in tmp)
                    {
                        buffer.Add(record);
                    }
                }
            }

            return buffer.ToArray();
        }

        /// <summary>
        /// Fills each report row from the source row with the same code, leaving rows without a
        /// source row unchanged.
        /// </summary>
        private void Merge(LineWelderRDData[] srcs, LineWelderRDData[] presrcs, LineWelderRD[] dsts, LineWelderRD[] predsts, DateTime begin)
        {
            // ToDictionary throws ArgumentException if Fetch returned two rows with the same
            // EquipmentCode.
            var sources = srcs.ToDictionary(x => x.EquipmentCode);
            var destinations = dsts.ToDictionary(x => x.Code);

            foreach (var source in destinations)
            {
                var code = source.Key;

                // Without previous-hour rows this stays a new blank record, so the previous-hour
                // branch below still runs on it.
                LineWelderRD presourcetemp = new LineWelderRD();
                if (predsts.Length > 0)
                {
                    presourcetemp = predsts.Find(x => x.Code == code);
                }


                var destination = source.Value;
                if (sources.TryGetValue(code, out var record))
                {
                    // W1L1 readings are cumulative, so the hour's count is the current reading
                    // minus the most recent earlier one.
                    if (presrcs.Length > 0 && code.IndexOf("W1L1") > -1)
                    {
                        LineWelderRDData presourcetemp3;
                        // A dictionary is built from presrcs for each destination; duplicate codes
                        // there would throw ArgumentException.
                        var answer = presrcs.ToDictionary(x => x.EquipmentCode).TryGetValue(code, out presourcetemp3);
                        if (!answer)
                        {
                            destination.OkQty = record.OkQty;
                            destination.NgQty = record.NgQty;
                        }
                        else
                        {
                            // For example, current OkQty 1500 and earlier 1200 give 300. If the
                            // current value is lower, such as 80 against 1200, the raw 80 is kept.
                            destination.OkQty = record.OkQty >= presourcetemp3.OkQty ? record.OkQty - presourcetemp3.OkQty : record.OkQty;
                            destination.NgQty = record.NgQty >= presourcetemp3.NgQty ? record.NgQty - presourcetemp3.NgQty : record.NgQty;
                        }
                    }
                    else if (code.IndexOf("W1L1") > -1)
                    {
                        destination.OkQty = record.OkQty;
                        destination.NgQty = record.NgQty;
                    }
                    // Non-W1L1 readings carry per-hour columns H0 to H23 and H0NG to H23NG, read
                    // here by reflection.
                    if (code.IndexOf("W1L1") < 0)
                    {
                        for (int i = 0; i < 24; i++)
                        {
                            string H = "H" + i.ToString(); //0<=i<24
                            string HNG = "H" + i.ToString() + "NG"; //0<=i<24
                            // Rows from Load always belong to begin, so only the column of begin's
                            // hour is used; for begin 14:00 that is H14 and H14NG.
                            if (destination.Year == begin.Year && destination.Month == begin.Month && destination.Day == begin.Day && destination.Hour == begin.Hour && destination.Hour == i)
                            {
                                // GetProperty returns null for a missing column name, and GetValue
                                // then throws NullReferenceException.
                                destination.OkQty = OneExtensions.Int64(record.GetType().GetProperty(H).GetValue(record, null));
                                destination.NgQty = OneExtensions.Int64(record.GetType().GetProperty(HNG).GetValue(record, null));
                            }
                            if (presourcetemp != null)
                            {
                                DateTime beginPrevHour = begin.AddHours(-1);
                                // Per the inline note, hours 7 and 23 mark shift changes, so a
                                // previous hour of 7 or 23 takes H23 and H23NG instead.
                                if (beginPrevHour.Hour != 23 && beginPrevHour.Hour != 7) //7为每日白班第一个小时；23为每日夜班第一个小时-1
                                {
                                    // Only when i matches the previous hour's Hour are its
                                    // counters replaced from the current reading's column for that
                                    // hour and updated in the database at once.
                                    if (presourcetemp.Year == beginPrevHour.Year && presourcetemp.Month == beginPrevHour.Month && presourcetemp.Day == begin.Day && presourcetemp.Hour == beginPrevHour.Hour && presourcetemp.Hour == i)
                                    {
                                        presourcetemp.OkQty = OneExtensions.Int64(record.GetType().GetProperty(H).GetValue(record, null));
                                        presourcetemp.NgQty = OneExtensions.Int64(record.GetType().GetProperty(HNG).GetValue(record, null));
                                        // The log entry is written only when Update returns an
                                        // empty error text.
                                        if (ReportDB.Update(presourcetemp).IsEmpty())Log.Write(this, "已更新前1小时的记录。", begin.Lucid(true, true, false, true));
                                    }
                                }
                                else
                                {
                                    // These values are taken from H23 and H23NG on each pass of
                                    // the loop, whatever i is.
                                    presourcetemp.OkQty = OneExtensions.Int64(record.GetType().GetProperty("H23").GetValue(record, null));
                                    presourcetemp.NgQty = OneExtensions.Int64(record.GetType().GetProperty("H23NG").GetValue(record, null));
                                }
                            }
                        }
                    }

                    destination.Name = record.EquipmentName;
                    destination.MachineState = record.MachineState;
                    destination.MachineStateDesc = record.StatusName;
                    destination.Read = record.CreateTime.Stamp();
                    destination.ReadLucid = record.CreateTime.Lucid();
                    destination.ReadDT = record.CreateTime;
                    // Copying the source Id is what GetHour reads back as the resume point, and it
                    // keeps the row out of Clear.
                    destination.Id = record.Id;
                    destination.Oee = record.Oee;
                    destination.Av = record.Av;
                    destination.LF = record.LF;
                    destination.Me = record.Me;
                    destination.Se = record.Se;
                    destination.PerformanceEfficiency = record.PerformanceEfficiency;
                    destination.MachineState = record.MachineState;
                    destination.StandardOutput = record.StandardOutput;
                    destination.CycleTime = record.CycleTime;
                    destination.OkRate = record.OkRate;
                    destination.DayShiftOkQty = record.DayShiftOkQty;
                    destination.NightShiftOkQty = record.NightShiftOkQty;
                    destination.DayShiftNgQty = record.DayShiftNgQty;
                    destination.NightShiftNgQty = record.NightShiftNgQty;
                    destination.DeviceId = record.DeviceId;
                    destination.EquipmentCode = record.EquipmentCode;
                    destination.CreateTime = record.CreateTime;
                    destination.CreateUserId = record.CreateUserId;
                    destination.UpdateUserId = record.UpdateUserId;
                    destination.Remark = record.Remark;
                }

            }

        }

        /// <summary>
        /// Reads a property of a source row by name, caching each PropertyInfo in ReadPis. An
        /// unknown name caches null, and GetValue then throws NullReferenceException.
        /// </summary>
        private object Read(LineWelderRDData record, String property)
        {
            if (!ReadPis.TryGetValue(property, out var p))
            {
                p = typeof(LineWelderRDData).GetProperty(property);
                ReadPis.Add(property, p);
            }
            return p.GetValue(record);
        }

        /// <summary>
        /// Updates each row and returns how many were written; Sync uses the count to decide
        /// whether to go on.
        /// </summary>
        private int Save(LineWelderRD[] records)
        {
            if (records.IsEmpty()) return 0;
            var count = records.Length;
            var saved = 0;
            for (int i = 0; i < count; i++)
            {
                // On a break this returns the number already saved, because the postfix increment
                // yields the old value.
                if (Program.CronBreaking) return saved++;
                var record = records[i];
                var updateError = ReportDB.Update(record);
                // Any update error stops the whole run with an exception.
                if (updateError.NotEmpty()) throw new SqlException(updateError);
                saved++;
            }
            return saved;
        }

        /// <summary>
        /// Deletes the hour's report rows whose Id is still 0, meaning Merge never gave them a
        /// source Id.
        /// </summary>
        private void Clear(DateTime begin)
        {
            var y = begin.Year; var m = begin.Month; var d = begin.Day; var h = begin.Hour;
            var sql = $"delete {DstTable} where _year = {y} and _month = {m} and _day = {d} and _hour = {h} and Id = 0";
            var answer = ReportDB.Execute(sql);
            if (!answer.Success) throw new SqlException(answer);
            // The log entry is written whether or not any row was deleted.
            Log.Write(this, "清除无效数据。", begin.Lucid(true, true, false, true));
        }

        /// <summary>
        /// Cache for Read, shared by all instances because it is static.
        /// </summary>
        private static Dictionary<String, PropertyInfo> ReadPis = new Dictionary<String, PropertyInfo>();

    }
}
