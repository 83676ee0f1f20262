/*
 * Copies hourly welding-machine readings from the SCADA source table into the report table,
 * keeping one report row per equipment code and hour. The constructor opens both databases, keeps
 * them in fields and calls Sync repeatedly until it returns false. Sync asks GetHour where to
 * resume, syncs that hour, then walks forward through later hours that hold readings. Each
 * one-hour sync reads the last source reading per device, has Load fetch or insert that hour's
 * report rows, fills them, writes them with Save and then runs Clear for the same hour.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;
using One.MesReport.Device;

namespace One.MesReport.Cron.Device
{
    [Cron(60)]
    public class 联鹏叠焊机
    {
        /// <summary>
        /// Both clients are set by the constructor only for the span of its using blocks, and every
        /// other method reads them, so Sync and its helpers must run inside that span.
        /// </summary>
        private IDbClient ReportDB;
        private IDbClient ScadaDB;

        /// <summary>
        /// Nothing happens when SCADA is not configured. Otherwise the do-while repeats Sync while
        /// it reports a full 24 synced hours, so a large backlog is worked off in 24-hour runs
        /// before both databases are disposed.
        /// </summary>
        public 联鹏叠焊机()
        {
            //  判断是否配置了 SCADA。
            if (!OneSources.ContainsSCADA)
                return;

            //  创建数据库。
            using (var report = OneSources.MesReport())
            using (var scada = OneSources.GalvevexScada())
            {
                //  临时保存。
                ReportDB = report;
                ScadaDB = scada;

                //  连续同步满 24 小时时，再次同步。
                do { } while (Sync());
            }
        }

        /// <summary>
        /// Returns true only when 24 hours with data after the start hour were synced; empty hours
        /// are skipped. Example: start 08:00 and hours 09:00 through 08:00 next day all hold rows
        /// means sync reaches 24 and the loop runs again.
        /// </summary>
        private bool Sync()
        {
            const string srcTable = "Scada2_LBHLH_Data";
            // The target table name comes from the TableAttribute on LBHLH, so GetHour, Load and
            // Clear address the same table the records are mapped to.
            var dstTable = TableAttribute.Parse<LBHLH>().Name;

            //  获取要采集的起始小时。
            var hour = GetHour(srcTable, dstTable);

            //  获取失败，则跳过。
            //  表中可能没有数据，不记录。
            if (hour.Stamp() < 1)
                return false;

            //  同步 SCADA 数据到报表数据库。
            var inc = Sync(srcTable, dstTable, hour);
            Logger.Write(this, $"已同步当前小时的 {inc} 行记录。", hour.Lucid(true, true, false, true));

            //  继续同步之后的小时，最多 24 小时，跳过没有数据的小时。
            var next = hour;
            // Counts only the later hours that produced rows; empty hours are jumped over and do
            // not count toward the 24.
            int sync = 0;
            while (true)
            {
                if (sync > 23) break;

                next = next.AddHours(1);
                var add = Sync(srcTable, dstTable, next);
                if (add < 1)
                {
                    //  有一个小时的数据不存在，跳到之后有数据的小时，没有则终止检查。
                    if (Program.CronBreaking) break;
                    // For an empty hour, look for the next hour with readings starting one hour
                    // later, then step back one hour so the AddHours(1) at the top of the loop
                    // lands exactly on it. Example: 13:00 is empty and the next reading is at
                    // 17:00, so next becomes 16:00 and 17:00 is synced next. If nothing follows,
                    // or the service is stopping, the walk ends.
                    var later = ScadaDB.NextReadingHour(srcTable, next.AddHours(1));
                    if (later == null) break;
                    next = later.Value.AddHours(-1);
                    continue;
                }
                else
                {
                    //  后面的小时数据存在，计数加一。
                    sync++;
                    Logger.Write(this, $"已同步后一小时的 {add} 行记录。", next.Lucid(true, true, false, true));
                }
            }

            // Returning true makes the constructor call Sync again, which restarts from the newest
            // hour now stored in the report table.
            if (sync > 23)
            {
                //  之后的 24 小时都有数据，需要再次同步。
                return true;
            }
            else if (sync > 0)
            {
                //  之后的小时有数据但不足 24 小时，结束本次同步。
                return false;
            }
            else
            {
                //  之后一小时也没有数据，补充同步前一小时。

                var previous = hour.AddHours(-1);
                // No later hour had data, so the hour before the start hour is synced once more
                // before stopping.
                var add = Sync(srcTable, dstTable, previous);
                if (add > 0)
                    Logger.Write(this, $"已同步前一小时的 {add} 行记录。", previous.Lucid(true, true, false, true));

                return false;
            }
        }

        /// <summary>
        /// Syncs the hour starting at begin and returns the number of report rows written. It
        /// returns 0 when the service is stopping or the source has no readings in that hour. The
        /// query takes, for each EquipmentCode, the row with the largest ReadTime in the range from
        /// begin up to one hour later, and joins the equipment name from FMM_Equipment.
        /// </summary>
        private int Sync(string srcTable, string dstTable, DateTime begin)
        {
            //  程序要求中止。
            if (Program.CronBreaking)
                return 0;

            //  源表为以小时为单位的数量值。

            //  获取指定小时开始的时间。
            var begintime = begin.Lucid(true, true, true, true);

            //  指定小时的结束时间。
            var endtime = begin.AddHours(1).Lucid(true, true, true, true);

            //  获取一小时之内，每个设备缓存表里的最大时间。
            var cmd = $@"
select c.name as EquipmentName, b.*
from (
	select EquipmentCode, max(ReadTime) as ReadTime
	from {srcTable}
	where ReadTime >= '{begintime}' and ReadTime < '{endtime}'
	group by EquipmentCode
) a
left join {srcTable} b on a.EquipmentCode = b.EquipmentCode and a.ReadTime = b.ReadTime
left join FMM_Equipment c on c.Code = a.EquipmentCode
";

            LBHLH[] wksdata = null;
            using (var q = ScadaDB.Query(cmd))
            {
                //  发送失败，返回错误。
                if (!q.Success)
                    throw new SqlException(q);

                //  记录总数 0。
                int rows = q.Rows;
                if (rows < 1)
                    return 0;

                //  设备编码列表。
                var codelist = new List<string>(rows);
                // These codes decide which report rows Load returns or creates; blank codes are
                // left out.
                for (int n = 0; n < rows; n++)
                {
                    var code = q.Text(n, "EquipmentCode").ToTrim();
                    if (code.NotEmpty()) codelist.Add(code);
                }

                //  载入数据。
                wksdata = Load(dstTable, begin, codelist.ToArray());
                // Keyed by Code so each source row below finds the report row for its device.
                var dict = wksdata.ToDictionary(x => x.Code);

                //  设置各指标。
                var count = 0;
                for (int n = 0; n < rows; n++)
                {
                    var ecode = q.Text(n, "EquipmentCode").ToTrim();
                    if (ecode.IsEmpty()) continue;

                    var time = q.DateTime(n, "ReadTime");
                    // A row without ReadTime is skipped, and its report record keeps the values it
                    // already had.
                    if (time == null) continue;
                    if (dict.TryGetValue(ecode, out LBHLH x))
                    {
                        //  设置各指标。
                        x.Name = q.Text(n, "EquipmentName").ToTrim();
                        x.ReadDT = time.Value;
                        x.Read = time.Value.Stamp();
                        x.ReadLucid = time.Value.Lucid(true, true, true, true);
                        x.NormetoStatus = q.Int32(n, "NormetoStatus");
                        x.D19300 = q.Int32(n, "D19300");
                        x.D27000 = q.Int32(n, "D27000");
                        x.D26000 = q.Int32(n, "D26000");
                        x.D26010 = q.Int32(n, "D26010");
                        x.D26020 = q.Int32(n, "D26020");
                        x.D26030 = q.Int32(n, "D26030");
                        x.D26040 = q.Int32(n, "D26040");
                        x.D26050 = q.Int32(n, "D26050");
                        x.D26060 = q.Int32(n, "D26060");
                        x.D26070 = q.Int32(n, "D26070");
                        x.D26080 = q.Int32(n, "D26080");
                        x.D26090 = q.Int32(n, "D26090");
                        x.D26100 = q.Int32(n, "D26100");
                        x.D26110 = q.Int32(n, "D26110");
                        x.D26120 = q.Int32(n, "D26120");
                        x.D26130 = q.Int32(n, "D26130");
                        x.D26140 = q.Int32(n, "D26140");
                        x.D26150 = q.Int32(n, "D26150");
                        x.D26160 = q.Int32(n, "D26160");
                        x.D26170 = q.Int32(n, "D26170");
                        x.D26180 = q.Int32(n, "D26180");
                        x.D26190 = q.Int32(n, "D26190");
                        x.D26200 = q.Int32(n, "D26200");
                        x.D26210 = q.Int32(n, "D26210");
                        x.D26220 = q.Int32(n, "D26220");
                        x.D26230 = q.Int32(n, "D26230");

                        //  D19300 整机设备运行状态， 1:自动，2:暂停，3:待机，4:维护，其它:未知。

                        x.StatusValue = x.D19300;
                        x.StatusCode = "" + x.D19300;
                        switch (x.StatusValue)
                        {
                            case 1: x.StatusName = "自动"; break;
                            case 2: x.StatusName = "暂停"; break;
                            case 3: x.StatusName = "待机"; break;
                            case 4: x.StatusName = "维护"; break;
                            default: x.StatusName = ""; break;
                        }

                        //  对应的小时有数据，以小时为单位，取本小时的数据，仅有累加值。
                        var yieldall = new int[] { x.D26000, x.D26010, x.D26020, x.D26030, x.D26040, x.D26050, x.D26060, x.D26070, x.D26080, x.D26090, x.D26100, x.D26110, x.D26120, x.D26130, x.D26140, x.D26150, x.D26160, x.D26170, x.D26180, x.D26190, x.D26200, x.D26210, x.D26220, x.D26230 };
                        // D26000 to D26230 are cumulative counters for the 24 hours of the day, in
                        // order, so the hour of begin selects one of them. For example, begin at
                        // 09:00 gives index 9, which is D26090. Only that value goes into Yield.
                        x.Yield = yieldall[begin.Hour];

                        count++;
                    }
                }

            }

            if (wksdata == null) return 0;
            // The count returned is the number of updated rows; the row count from Clear is not
            // used.
            var saved = Save(wksdata);
            // Removes this hour's report rows whose _read is still 0.
            Clear(dstTable, begin);
            return saved;
        }

        /// <summary>
        /// Truncates a time to the start of its hour. Example: a newest _read that converts to
        /// 10:37 yields 10:00. When the report table is empty, the earliest source ReadTime is used
        /// instead, and an empty source table throws.
        /// </summary>
        private DateTime GetHour(string srcTable, string dsttable)
        {
            //  查询 MesReport，获取最大时间。( 表示当前处理的是哪个小时 )
            var hourmax = ReportDB.Cell($"select max(_read) from {dsttable}").Int64();

            if (hourmax > 0)
            {
                //  有旧数据，获取最近的那个小时。
                var time = hourmax.DateTime();
                return new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0);
            }
            else
            {
                //  无旧数据（第一次打开程序），获取设备列表中最早的时间。
                var cmd = $"select min(ReadTime) from {srcTable}";
                using (var q = ScadaDB.Query(cmd))
                {
                    if (!q.Success)
                        throw new SqlException(q);

                    //  读取最早的时间。
                    var earliest = q.DateTime(0, 0);
                    if (earliest == null)
                        throw new Exception($"表 GalvevexSCADA.{srcTable} 中无数据。");

                    var time = earliest.Value;
                    return new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0);
                }
            }
        }

        /// <summary>
        /// Returns one record per code, in the order given, for the hour of begin. A code with no
        /// row yet gets a new row holding only Code and the year, month, day and hour parts, and
        /// that row is inserted at once. An empty code list returns an empty array without any
        /// query.
        /// </summary>
        private LBHLH[] Load(string dstTable, DateTime begin, string[] codes)
        {
            if (codes.IsEmpty())
                return new LBHLH[0];

            //  查询 SQL Server 的 Report 数据库。
            var cmd = $"select * from {dstTable} where _year = {begin.Year} and _month = {begin.Month} and _day = {begin.Day} and _hour = {begin.Hour}";

            var newrecord = new List<LBHLH>();
            using (var qreport = ReportDB.Query(cmd))
            {
                if (!qreport.Success)
                    throw new SqlException(qreport);

                //  已存在的记录，编码与记录类的字典。
                var existsdict = qreport.Fill<LBHLH>().ToDictionary(x => x.Code);

                //  保证在报表数据库中的每个设备中都有记录匹配到。可能存在新来的设备，在报表数据库中无记录，需要插入记录。
                for (int n = 0; n < codes.Length; n++)
                {
                    //  获取当前遍历序号对应的编码。
                    var code = codes[n];

                    //  SQL Server 数据库存在当前遍历序号对应的编码。
                    if (existsdict.TryGetValue(code, out LBHLH x))
                    {
                        newrecord.Add(existsdict[code]);
                    }
                    else
                    {
                        //  报表数据库不存在当前遍历序号对应的编码。
                        x = new LBHLH
                        {
                            Code = codes[n],
                            Year = begin.Year,
                            Month = begin.Month,
                            Day = begin.Day,
                            Hour = begin.Hour,
                        };
                        var error = ReportDB.Insert(x);
                        if (error.NotEmpty())
                            throw new SqlException(error);
                        newrecord.Add(x);
                    }
                }
            }

            return newrecord.ToArray();
        }

        /// <summary>
        /// Updates each record in turn. The first failure is logged and thrown, so whenever the
        /// method returns, the count equals the number of records.
        /// </summary>
        private int Save(LBHLH[] records)
        {
            if (records.IsEmpty())
                return 0;

            int success = 0;

            for (int i = records.Length, n = 0; n < i; n++)
            {
                var record = records[n];
                var error = ReportDB.Update(record);
                if (error.IsEmpty()) success++;
                else
                {
                    Logger.Write(this, "保存失败。", "Read=" + record.ReadLucid, "Code=" + record.Code, error);
                    throw new SqlException(error);
                }
            }

            return success;
        }

        private int Clear(string dstTable, DateTime begin)
        {
            int year = begin.Year, month = begin.Month, day = begin.Day, hour = begin.Hour;

            // Matches the same year, month, day and hour columns that Load filters on.
            var c = $"delete {dstTable} where _year = {year} and _month = {month} and _day = {day} and _hour = {hour} and _read = 0";
            var e = ReportDB.Execute(c);
            if (!e.Success)
                throw new SqlException(e);
            return e.Rows;
        }
    }
}
