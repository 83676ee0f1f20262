/*
 * Builds hourly device records for the report database from readings kept in a separate monitoring
 * database. The constructor finds the latest whole hour already stored. It then walks the last 25
 * hours and calls Scada for each hour that is new or among the three most recent. Scada runs three
 * steps on a monitoring connection it opens for that hour: EnumScada lists the ledger machines,
 * FetchScada picks a profile-specific reader that fills in counters and times, and Save inserts or
 * updates rows in the report table. The report connection opened by the constructor is shared by
 * every hour, and a stop request is checked between steps so a run can end before the save step.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesReport.Cron.Device
{
    /// <summary>
    /// The scheduler finds the job through this attribute. All the work is done in the constructor,
    /// and the only instance state is the table name field. Nothing carries over from one run to
    /// the next except the rows already in the report table.
    /// </summary>
    [Cron(60)]
    public class 每小时信息
    {
        /// <summary>
        /// This one constant is the logger category for every message here and also the Store value
        /// stamped on each record in EnumScada, so changing it also changes what is saved.
        /// </summary>
        private const string GalvevexScada = "GalvevexScada";
        /// <summary>
        /// The table name comes from the mapping attribute of DeviceHourlyInfo, so the raw SQL in
        /// this class follows that attribute.
        /// </summary>
        private string tableName = TableAttribute.Parse<DeviceHourlyInfo>(true).Name;

        /// <summary>
        /// All the work runs in the constructor. Each time the job is created, it recomputes the
        /// recent hours.
        /// </summary>
        public 每小时信息()
        {
            // The clock is read once, so the whole run uses one reference time and the 25 periods
            // below stay contiguous even if the run crosses an hour boundary.
            var now = DateTime.Now;

            // 获取最小开始时间
            var begin1 = Period.Hour(now.AddDays(-1)).BeginDateTime;
            // The report connection is opened once and handed to Scada for every hour that is
            // processed. The using block disposes it on every exit, including the early returns on
            // a stop request.
            using (var report = OneSources.MesReport(true))
            {
                // period_begin is in milliseconds, and the modulo keeps only rows that start on a
                // whole hour. The result is the start of the latest hour already saved in the
                // report table.
                var scalarSQL = $"select max(period_begin) from {tableName} where period_begin % 3600000 = 0";
                // Both this value and Period.BeginStamp are millisecond stamps, so they are
                // compared directly below. A result of 0 lets every hour in the loop pass the
                // test, so an empty table is filled for the full 25 hours.
                var hourly = report.Cell(scalarSQL, true).Int64();
                // A stop request is checked right after the only query on the report database,
                // before any hour is processed.
                if (Program.CronBreaking) return;

                // 正在计算的
                for (var i = 0; i <= 24; i++)
                {
                    // The loop runs i from 0 to 24 inclusive, which is 25 steps. Each step adds
                    // one more hour to begin1, ending at the current hour.
                    var period = Period.Hour(begin1.AddHours(i));
                    // Hours 22 to 24 of the loop are always recomputed, along with any hour at or
                    // after the latest hour already stored. For example, at 10:25 begin1 is
                    // yesterday 10:00, so i = 22, 23 and 24 give today 08:00, 09:00 and the
                    // current hour, 10:00, which is still incomplete. An hour whose start equals
                    // the stored maximum is also rewritten, because the test uses >=.
                    if (i >= 22 || period.BeginStamp >= hourly)
                    {
                        // The check runs again before each hour. A stop request that arrives while
                        // earlier hours are being saved ends the loop before the next hour starts,
                        // and hours already saved stay saved.
                        if (Program.CronBreaking) return;
                        // The count that Scada returns is not used here. An hour that fails or
                        // finds nothing is tried again on a later run, as long as it still passes
                        // the test above.
                        Scada(report, period);
                    }
                }
            }
        }

        /// <summary>
        /// Processes one hour in order: enumerate devices, fetch readings, then save. Any empty
        /// result stops the chain and returns 0.
        /// </summary>
        private Int32 Scada(IDbClient report, Period period)
        {
            // The Begin line is written before the monitoring source is opened, so it appears in
            // the log even for hours that end at the null check below.
            Logger.Write(this, GalvevexScada, "Begin", period.BeginLucid);
            // A new monitoring connection is opened for each hour and disposed when that hour is
            // done. The report connection comes from the caller and stays open across hours.
            using (var scada = OneSources.GalvevexScada(false))
            {
                // If the monitoring source cannot be opened, the hour is skipped and nothing is
                // written.
                if (scada is null) return 0;

                // 查询设备台账
                var devices = EnumScada(scada, period);
                // Checking for a stop request between steps lets shutdown happen before saving. A
                // stop during this hour's work means nothing is saved for it.
                if (Program.CronBreaking) return 0;
                // An empty ledger leaves nothing to fetch, so the hour ends without touching the
                // report table.
                if (devices.IsEmpty()) return 0;
                // The count logged here covers every ledger machine of any type, because the
                // profile's type filter in FetchScada has not been applied yet.
                Logger.Write(this, GalvevexScada, $"Found {devices.Length} devices");

                // 查询生产日志
                var fetches = FetchScada(scada, period, devices);
                if (Program.CronBreaking) return 0;
                // Null from the fetch step, and an empty array when no query row matched a ledger
                // device, both end the hour here before Save is reached.
                if (fetches.IsEmpty()) return 0;
                // For the profile that splits each machine into sides A and B, this count is twice
                // the number of matched machines.
                Logger.Write(this, GalvevexScada, $"Fetched {fetches.Length} records");

                // 保存
                var saved = Save(report, fetches);
                // This is the number of rows written without error. It can be lower than the
                // fetched count when a record has several stored matches or a write fails.
                Logger.Write(this, GalvevexScada, $"Saved {saved} records");
                return saved;
            }
        }

        /// <summary>
        /// Builds one record per ledger machine, stamped with the period and store, which the fetch
        /// methods then fill with readings.
        /// </summary>
        private DeviceHourlyInfo[] EnumScada(IDbClient scada, Period period)
        {
            // The query returns every ledger machine with no filter. The left join keeps machines
            // whose type row is missing, and their type columns are then empty. Such machines
            // never pass the type code filters applied later, so they are never saved.
            var sql = $@"
select
    d.code as device_code,
    d.name as device_name,
    t.code as type_code,
    t.name as type_name
from fmm_equipment d
left join fmm_equipmenttype t on d.equipmenttypeid = t.id
";

            // Fill builds one DeviceHourlyInfo per ledger row. The query object is disposed once
            // the records are built, and the records are returned after that.
            using (var query = scada.Query(sql))
            {
                var results = query.Fill<DeviceHourlyInfo>();
                foreach (var result in results)
                {
                    // Every record gets the same Store and AreaNo values. Within one run, only the
                    // device code, and later the side, tell records apart.
                    result.Store = GalvevexScada;
                    result.AreaNo = 0;
                    // Begin and End are the period's stamps. Save groups on Begin and matches it
                    // against period_begin.
                    result.Begin = period.BeginStamp;
                    result.End = period.EndStamp;
                    // Moment holds the readable form of the period start, and Save puts it in its
                    // error messages.
                    result.Moment = period.BeginLucid;
                }
                // The same objects are passed on to FetchScada. Two of the profile readers fill
                // these objects in place and return them. The third copies fields from them into
                // new records.
                return results;
            }
        }

        /// <summary>
        /// Writes the fetched records to the report table. Each record is compared with the flagged
        /// rows already stored for its period start. It updates the single match, inserts a new row
        /// when there is no match, and is skipped when there are several. The method returns how
        /// many writes succeeded.
        /// </summary>
        private Int32 Save(IDbClient report, DeviceHourlyInfo[] records)
        {
            // With nothing to write, the report table is not queried and the count is 0.
            if (records.IsEmpty()) return 0;

            var saved = 0;
            // The existing flagged rows are loaded once for each distinct period start among the
            // records. All records from EnumScada share one start.
            var range = records.Select(x => x.Begin).ToArray().Distinct();
            // Records passed in by Scada come from one period, so this loop runs only once for
            // them.
            foreach (var item in range)
            {
                // 查询
                var sql = $"select * from {tableName} where _flag = 1 and period_begin = {item}";
                // Only rows with _flag equal to 1 are loaded as candidates. A record whose only
                // stored row has another flag value finds no match, so a new row is inserted for
                // it.
                var existing = report.Query<DeviceHourlyInfo>(sql);

                // 保存。
                foreach (var record in records)
                {
                    // Updateable decides whether an existing row stands for the same record. More
                    // than one match is logged and that record is neither inserted nor updated.
                    var matches = existing.FindAll(x => x.Updateable(record)).ToArray();
                    if (matches.Length > 1)
                    {
                        Logger.Write(this, GalvevexScada, "Save Error", record.DeviceCode, "当前期间内存在此设备的多条记录。");
                    }
                    else if (matches.Length == 1)
                    {
                        // Reusing the stored key makes Update overwrite the existing row instead
                        // of adding a duplicate for the hour.
                        record.Key = matches[0].Key;
                        // Update and Insert return an error text, and an empty text means the
                        // write went through. The record object itself is written, carrying the
                        // key copied above.
                        var error = report.Update(record);
                        if (error.IsEmpty())
                        {
                            // Only successful writes are counted. A failed insert or update is
                            // logged and the loop moves on to the next record.
                            saved = saved + 1;
                        }
                        else
                        {
                            // The failure is logged with the period's readable start and the
                            // device code, so the failing record can be found without its key.
                            Logger.Write(this, GalvevexScada, "Update Error", record.Moment, record.DeviceCode, error);
                        }
                    }
                    else
                    {
                        // No flagged row for this period matched the record, so a new row is
                        // added.
                        var error = report.Insert(record);
                        if (error.IsEmpty())
                        {
                            saved = saved + 1;
                        }
                        else
                        {
                            Logger.Write(this, GalvevexScada, "Insert Error", record.Moment, record.DeviceCode, error);
                        }
                    }
                }
            }
            // The total counts successful updates and inserts together. Skipped duplicates and
            // failed writes are not counted.
            return saved;
        }

        /// <summary>
        /// Chooses the register reader for the current site profile and returns its records, or
        /// null when there are no devices to read.
        /// </summary>
        private DeviceHourlyInfo[] FetchScada(IDbClient scada, Period period, DeviceHourlyInfo[] devices)
        {
            if (devices.IsEmpty()) return null;
            // The site profile chooses how registers are read. An unknown profile returns null,
            // and Scada then saves nothing.
            switch (OneProgram.ProfileName)
            {
                // This profile yields one record per machine, with sides A and B summed and the
                // previous hour subtracted.
                case "valbenex": return FetchScadaZenvavia(scada, period, devices);
                // This profile yields two records per machine, one for each side, with the
                // previous hour subtracted per side.
                case "quadaro": return FetchScadaDortalia(scada, period, devices);
                // Both of these profiles use the per-hour register reader. For the second profile,
                // that method also folds paired machines into sides at its end.
                case "telratra": return FetchScadaTianjin(scada, period, devices);
                case "tordedor": return FetchScadaTianjin(scada, period, devices);
                default: return null;
            }
        }

        /// <summary>
        /// Reads the latest register values of each XDStringer machine in the current hour and in
        /// the previous hour. The difference becomes one combined record per machine, with sides A
        /// and B summed.
        /// </summary>
        private DeviceHourlyInfo[] FetchScadaZenvavia(IDbClient scada, Period period, DeviceHourlyInfo[] devices)
        {
            if (devices.IsEmpty()) return null;
            // Only XDStringer equipment has these registers. If none is found, the method returns
            // null and nothing is saved.
            devices = devices.Where(x => x.TypeCode == "XDStringer").ToArray();
            if (devices.IsEmpty()) return null;

            // For each equipment code, the inner query finds the latest read time inside a window
            // and joins back to fetch every address row at that time. Grouping with max(case ...)
            // then turns those rows into one row per machine, with one column per register. The c
            // block uses the current hour and the p block the previous hour. The outer left join
            // keeps machines that had no reading in the previous hour, and their p columns are
            // then empty.
            var sql = @"
select c.*, p.*
from (
    select
        x.equipmentcode as ccode,
        x.readtime as cread,
        max(case x.[address] when 'Status' then x.[data] end) cstatus,
        max(case x.[address] when 'D6012' then x.[data] end) c6012, --  A当班生产总串数
        max(case x.[address] when 'D6013' then x.[data] end) c6013, --  A当班不良串数
        max(case x.[address] when 'D6112' then x.[data] end) c6112, --  B当班生产总串数
        max(case x.[address] when 'D6113' then x.[data] end) c6113, --  B当班不良串数
        max(case x.[address] when 'D6062' then x.[data] end) c6062, --  A侧上料等待时间
        max(case x.[address] when 'D6064' then x.[data] end) c6064, --  A侧下料等待时间
        max(case x.[address] when 'D6066' then x.[data] end) c6066, --  A侧故障时间
        max(case x.[address] when 'D6068' then x.[data] end) c6068, --  A侧正常运行时间
        max(case x.[address] when 'D6070' then x.[data] end) c6070, --  A侧停产时间
        max(case x.[address] when 'D6162' then x.[data] end) c6162, --  B侧上料等待时间
        max(case x.[address] when 'D6164' then x.[data] end) c6164, --  B侧下料等待时间
        max(case x.[address] when 'D6166' then x.[data] end) c6166, --  B侧故障时间
        max(case x.[address] when 'D6168' then x.[data] end) c6168, --  B侧正常运行时间
        max(case x.[address] when 'D6170' then x.[data] end) c6170  --  B侧停产时间
    from (
        select y.* from (
            select equipmentcode, max(readtime) as readtime
            from scada2_commonhistorydata
            where readtime >= @cbegin and readtime < @cend
            group by equipmentcode
        ) x
        left join scada2_commonhistorydata y on x.equipmentcode = y.equipmentcode and x.readtime = y.readtime
    ) x
    group by equipmentcode, readtime
) c
left join (
    select
        x.equipmentcode as pcode,
        x.readtime as pread,
        max(case x.[address] when 'Status' then x.[data] end) pstatus,
        max(case x.[address] when 'D6012' then x.[data] end) p6012, --  A当班生产总串数
        max(case x.[address] when 'D6013' then x.[data] end) p6013, --  A当班不良串数
        max(case x.[address] when 'D6112' then x.[data] end) p6112, --  B当班生产总串数
        max(case x.[address] when 'D6113' then x.[data] end) p6113, --  B当班不良串数
        max(case x.[address] when 'D6062' then x.[data] end) p6062, --  A侧上料等待时间
        max(case x.[address] when 'D6064' then x.[data] end) p6064, --  A侧下料等待时间
        max(case x.[address] when 'D6066' then x.[data] end) p6066, --  A侧故障时间
        max(case x.[address] when 'D6068' then x.[data] end) p6068, --  A侧正常运行时间
        max(case x.[address] when 'D6070' then x.[data] end) p6070, --  A侧停产时间
        max(case x.[address] when 'D6162' then x.[data] end) p6162, --  B侧上料等待时间
        max(case x.[address] when 'D6164' then x.[data] end) p6164, --  B侧下料等待时间
        max(case x.[address] when 'D6166' then x.[data] end) p6166, --  B侧故障时间
        max(case x.[address] when 'D6168' then x.[data] end) p6168, --  B侧正常运行时间
        max(case x.[address] when 'D6170' then x.[data] end) p6170  --  B侧停产时间
    from (
        select y.* from (
            select equipmentcode, max(readtime) as readtime
            from scada2_commonhistorydata
            where readtime >= @pbegin and readtime < @pend
            group by equipmentcode
        ) x
        left join scada2_commonhistorydata y on x.equipmentcode = y.equipmentcode and x.readtime = y.readtime
    ) x
    group by equipmentcode, readtime
) p on c.ccode = p.pcode
";

            // The previous hour's window feeds the p columns of the query, which are joined to the
            // current hour's c columns on equipment code.
            var previous = period.Previous();
            // Each window runs from its begin up to, but not including, its end, matching the >=
            // and < tests in the SQL.
            var parameters = new Dictionary<string, Object>
            {
                { "@cbegin", period.BeginDateTime },
                { "@cend", period.EndDateTime },
                { "@pbegin", previous.BeginDateTime },
                { "@pend", previous.EndDateTime },
            };

            // ToDictionary throws if two devices share a DeviceCode, so device codes must be
            // unique in the ledger.
            var mapping = devices.ToDictionary(x => x.DeviceCode);
            // At most one record per device is added, so the device count is enough capacity.
            var fetches = new List<DeviceHourlyInfo>(devices.Length);
            // The query is not limited to XDStringer machines. Rows for other equipment come back
            // and are dropped by the mapping lookup below.
            using (var query = scada.Query(sql, parameters))
            {
                // A failed query returns null, and Scada then treats the hour as having nothing to
                // save.
                if (!query.Success) return null;
                // Each row is one machine that had a reading in the current hour. A machine with
                // no current reading produces no row, and so no record.
                for (var i = 0; i < query.Rows; i++)
                {
                    var code = query.Text(i, "ccode");
                    // This is the time of the latest reading in the current hour. It is later
                    // stored on the record both as a stamp and in readable form.
                    var read = query.DateTime(i, "cread");
                    var status = query.Text(i, "cstatus");
                    // Negative register values are clamped to zero before any sums or differences
                    // are taken.
                    var cYield = Math.Max(0, query.Int64(i, "c6012"));
                    var cNoGood = Math.Max(0, query.Int64(i, "c6013"));
                    var cYield2 = Math.Max(0, query.Int64(i, "c6112"));
                    var cNoGood2 = Math.Max(0, query.Int64(i, "c6113"));
                    var cPreparing = Math.Max(0, query.Int64(i, "c6062"));
                    var cPreparing2 = Math.Max(0, query.Int64(i, "c6064"));
                    var cFault = Math.Max(0, query.Int64(i, "c6066"));
                    var cRunning = Math.Max(0, query.Int64(i, "c6068"));
                    var cIdle = Math.Max(0, query.Int64(i, "c6070"));
                    var cPreparing3 = Math.Max(0, query.Int64(i, "c6162"));
                    var cPreparing4 = Math.Max(0, query.Int64(i, "c6164"));
                    var cFault2 = Math.Max(0, query.Int64(i, "c6166"));
                    var cRunning2 = Math.Max(0, query.Int64(i, "c6168"));
                    var cIdle2 = Math.Max(0, query.Int64(i, "c6170"));
                    // The p variables come from the previous hour's latest reading of the same
                    // registers as the matching c variables above.
                    var pYield = Math.Max(0, query.Int64(i, "p6012"));
                    var pNoGood = Math.Max(0, query.Int64(i, "p6013"));
                    var pYield2 = Math.Max(0, query.Int64(i, "p6112"));
                    var pNoGood2 = Math.Max(0, query.Int64(i, "p6113"));
                    var pPreparing = Math.Max(0, query.Int64(i, "p6062"));
                    var pPreparing2 = Math.Max(0, query.Int64(i, "p6064"));
                    var pFault = Math.Max(0, query.Int64(i, "p6066"));
                    var pRunning = Math.Max(0, query.Int64(i, "p6068"));
                    var pIdle = Math.Max(0, query.Int64(i, "p6070"));
                    var pPreparing3 = Math.Max(0, query.Int64(i, "p6162"));
                    var pPreparing4 = Math.Max(0, query.Int64(i, "p6164"));
                    var pFault2 = Math.Max(0, query.Int64(i, "p6166"));
                    var pRunning2 = Math.Max(0, query.Int64(i, "p6168"));
                    var pIdle2 = Math.Max(0, query.Int64(i, "p6170"));

                    // Rows without an equipment code or read time are ignored.
                    if (code.NotEmpty() && read)
                    {
                        // Each total adds a side A register to its side B counterpart, as labelled
                        // in the SQL comments, so the record describes the whole machine.
                        var stringers = cYield + cYield2;
                        var noGood = cNoGood + cNoGood2;
                        // Preparing combines four registers over these two statements: the loading
                        // and unloading wait times of side A and of side B.
                        var preparing = cPreparing2 + cPreparing3;
                        preparing += cPreparing + cPreparing4;
                        var fault = cFault2 + cFault;
                        var running = cRunning2 + cRunning;
                        var idle = cIdle2 + cIdle;

                        // Rows for equipment that is not a filtered XDStringer device are dropped.
                        if (mapping.TryGetValue(code, out var device))
                        {
                            var valid = true;
                            // The counters grow through a shift and drop back when the shift
                            // changes. If any current count is below the previous hour's, no
                            // subtraction is done, and the current raw counter is taken as the
                            // hour's figure. Example: 120 then 150 gives 30; 480 then 40 is
                            // treated as a reset and gives 40.
                            if (cYield < pYield) valid = false;
                            else if (cNoGood < pNoGood) valid = false;
                            else if (cYield2 < pYield2) valid = false;
                            else if (cNoGood2 < pNoGood2) valid = false;
                            if (valid)
                            {
                                // 减去上一小时
                                stringers -= pYield + pYield2;
                                noGood -= pNoGood + pNoGood2;
                                // The time totals are reduced under the same condition, and that
                                // condition checks only the counters. Example: current yields of
                                // 150 on side A and 90 on side B, with previous yields of 120 and
                                // 60, give a Yield of 240 − 180 = 60.
                                preparing -= pPreparing2 + pPreparing3;
                                preparing -= pPreparing + pPreparing4;
                                fault -= pFault2 + pFault;
                                running -= pRunning2 + pRunning;
                                idle -= pIdle2 + pIdle;
                            }

                            // The device object from the ledger is filled in place and added to
                            // the result, so each device yields at most one record here.
                            device.ReadStamp = read.Value.Stamp();
                            device.ReadLucid = read.Value.Lucid(true, true, true, true);
                            device.Yield = stringers;
                            device.NoGood = noGood;
                            // The accumulated fields keep the raw current counters, without the
                            // previous hour's values subtracted.
                            device.OkAccum = cYield + cYield2;
                            device.NgAccum = cNoGood + cNoGood2;
                            // Preparing, Fault, Running and Idle hold the hourly change when no
                            // counter reset was seen, and the raw current sums otherwise.
                            device.Preparing = preparing;
                            device.Fault = fault;
                            device.Running = running;
                            device.Idle = idle;
                            device.PreparingAccum = cPreparing + cPreparing2 + cPreparing3 + cPreparing4;
                            device.FaultAccum = cFault + cFault2;
                            device.RunningAccum = cRunning + cRunning2;
                            device.IdleAccum = cIdle + cIdle2;
                            fetches.Add(device);
                        }
                    }
                }
            }

            // Machines that matched no row are left out, so the array can be shorter than the
            // filtered device list, or empty.
            return fetches.ToArray();
        }

        /// <summary>
        /// Reads the same current-hour and previous-hour registers as the combined reader, plus a
        /// cycle register for each side. It returns two records per XDStringer machine, labelled A
        /// and B.
        /// </summary>
        private DeviceHourlyInfo[] FetchScadaDortalia(IDbClient scada, Period period, DeviceHourlyInfo[] devices)
        {
            if (devices.IsEmpty()) return null;
            // Only XDStringer machines are kept, because the SQL below does not filter by type.
            devices = devices.Where(x => x.TypeCode == "XDStringer").ToArray();
            if (devices.IsEmpty()) return null;

            // The query has the same shape as the combined reader's, with the cycle registers
            // D6017 and D6117 added to both the c block and the p block.
            var sql = @"
select c.*, p.*
from (
    select
        x.equipmentcode as ccode,
        x.readtime as cread,
        max(case x.[address] when 'Status' then x.[data] end) cstatus,
        max(case x.[address] when 'D6012' then x.[data] end) c6012, --  A当班生产总串数
        max(case x.[address] when 'D6013' then x.[data] end) c6013, --  A当班不良串数
        max(case x.[address] when 'D6017' then x.[data] end) c6017, --  A生产周期
        max(case x.[address] when 'D6112' then x.[data] end) c6112, --  B当班生产总串数
        max(case x.[address] when 'D6113' then x.[data] end) c6113, --  B当班不良串数
        max(case x.[address] when 'D6117' then x.[data] end) c6117, --  B生产周期
        max(case x.[address] when 'D6062' then x.[data] end) c6062, --  A侧上料等待时间
        max(case x.[address] when 'D6064' then x.[data] end) c6064, --  A侧下料等待时间
        max(case x.[address] when 'D6066' then x.[data] end) c6066, --  A侧故障时间
        max(case x.[address] when 'D6068' then x.[data] end) c6068, --  A侧正常运行时间
        max(case x.[address] when 'D6070' then x.[data] end) c6070, --  A侧停产时间
        max(case x.[address] when 'D6162' then x.[data] end) c6162, --  B侧上料等待时间
        max(case x.[address] when 'D6164' then x.[data] end) c6164, --  B侧下料等待时间
        max(case x.[address] when 'D6166' then x.[data] end) c6166, --  B侧故障时间
        max(case x.[address] when 'D6168' then x.[data] end) c6168, --  B侧正常运行时间
        max(case x.[address] when 'D6170' then x.[data] end) c6170  --  B侧停产时间
    from (
        select y.* from (
            select equipmentcode, max(readtime) as readtime
            from scada2_commonhistorydata
            where readtime >= @cbegin and readtime < @cend
            group by equipmentcode
        ) x
        left join scada2_commonhistorydata y on x.equipmentcode = y.equipmentcode and x.readtime = y.readtime
    ) x
    group by equipmentcode, readtime
) c
left join (
    select
        x.equipmentcode as pcode,
        x.readtime as pread,
        max(case x.[address] when 'Status' then x.[data] end) pstatus,
        max(case x.[address] when 'D6012' then x.[data] end) p6012, --  A当班生产总串数
        max(case x.[address] when 'D6013' then x.[data] end) p6013, --  A当班不良串数
        max(case x.[address] when 'D6017' then x.[data] end) p6017, --  A生产周期
        max(case x.[address] when 'D6112' then x.[data] end) p6112, --  B当班生产总串数
        max(case x.[address] when 'D6113' then x.[data] end) p6113, --  B当班不良串数
        max(case x.[address] when 'D6117' then x.[data] end) p6117, --  B生产周期
        max(case x.[address] when 'D6062' then x.[data] end) p6062, --  A侧上料等待时间
        max(case x.[address] when 'D6064' then x.[data] end) p6064, --  A侧下料等待时间
        max(case x.[address] when 'D6066' then x.[data] end) p6066, --  A侧故障时间
        max(case x.[address] when 'D6068' then x.[data] end) p6068, --  A侧正常运行时间
        max(case x.[address] when 'D6070' then x.[data] end) p6070, --  A侧停产时间
        max(case x.[address] when 'D6162' then x.[data] end) p6162, --  B侧上料等待时间
        max(case x.[address] when 'D6164' then x.[data] end) p6164, --  B侧下料等待时间
        max(case x.[address] when 'D6166' then x.[data] end) p6166, --  B侧故障时间
        max(case x.[address] when 'D6168' then x.[data] end) p6168, --  B侧正常运行时间
        max(case x.[address] when 'D6170' then x.[data] end) p6170  --  B侧停产时间
    from (
        select y.* from (
            select equipmentcode, max(readtime) as readtime
            from scada2_commonhistorydata
            where readtime >= @pbegin and readtime < @pend
            group by equipmentcode
        ) x
        left join scada2_commonhistorydata y on x.equipmentcode = y.equipmentcode and x.readtime = y.readtime
    ) x
    group by equipmentcode, readtime
) p on c.ccode = p.pcode
";

            // The previous hour supplies the p window that the differences are taken against.
            var previous = period.Previous();
            var parameters = new Dictionary<string, Object>
            {
                { "@cbegin", period.BeginDateTime },
                { "@cend", period.EndDateTime },
                { "@pbegin", previous.BeginDateTime },
                { "@pend", previous.EndDateTime },
            };

            // Lookups use the filtered list, so rows for machines of another type find no entry
            // and are skipped.
            var mapping = devices.ToDictionary(x => x.DeviceCode);
            // Each device yields two records, one for side A and one for side B, hence the doubled
            // capacity.
            var fetches = new List<DeviceHourlyInfo>(devices.Length * 2);
            using (var query = scada.Query(sql, parameters))
            {
                // A failed query returns null, which ends the hour in Scada before Save.
                if (!query.Success) return null;
                for (var i = 0; i < query.Rows; i++)
                {
                    var code = query.Text(i, "ccode");
                    var read = query.DateTime(i, "cread");
                    var status = query.Text(i, "cstatus");
                    var cYield = Math.Max(0, query.Int64(i, "c6012"));
                    var cNoGood = Math.Max(0, query.Int64(i, "c6013"));
                    // The cycle values are read as doubles and taken from the current hour only.
                    // No previous value is read or subtracted for them, even though the SQL also
                    // returns p6017 and p6117.
                    var cCycle = Math.Max(0, query.Double(i, "c6017"));
                    var cYield2 = Math.Max(0, query.Int64(i, "c6112"));
                    var cNoGood2 = Math.Max(0, query.Int64(i, "c6113"));
                    var cCycle2 = Math.Max(0, query.Double(i, "c6117"));
                    // The register order matches the combined reader: side A registers are in the
                    // 60xx range and side B registers in the 61xx range.
                    var cPreparing1 = Math.Max(0, query.Int64(i, "c6062"));
                    var cPreparing2 = Math.Max(0, query.Int64(i, "c6064"));
                    var cFault = Math.Max(0, query.Int64(i, "c6066"));
                    var cRunning = Math.Max(0, query.Int64(i, "c6068"));
                    var cIdle = Math.Max(0, query.Int64(i, "c6070"));
                    var cPreparing3 = Math.Max(0, query.Int64(i, "c6162"));
                    var cPreparing4 = Math.Max(0, query.Int64(i, "c6164"));
                    var cFault2 = Math.Max(0, query.Int64(i, "c6166"));
                    var cRunning2 = Math.Max(0, query.Int64(i, "c6168"));
                    var cIdle2 = Math.Max(0, query.Int64(i, "c6170"));
                    var pYield = Math.Max(0, query.Int64(i, "p6012"));
                    var pNoGood = Math.Max(0, query.Int64(i, "p6013"));
                    var pYield2 = Math.Max(0, query.Int64(i, "p6112"));
                    var pNoGood2 = Math.Max(0, query.Int64(i, "p6113"));
                    var pPreparing = Math.Max(0, query.Int64(i, "p6062"));
                    var pPreparing2 = Math.Max(0, query.Int64(i, "p6064"));
                    var pFault = Math.Max(0, query.Int64(i, "p6066"));
                    var pRunning = Math.Max(0, query.Int64(i, "p6068"));
                    var pIdle = Math.Max(0, query.Int64(i, "p6070"));
                    var pPreparing3 = Math.Max(0, query.Int64(i, "p6162"));
                    var pPreparing4 = Math.Max(0, query.Int64(i, "p6164"));
                    var pFault2 = Math.Max(0, query.Int64(i, "p6166"));
                    var pRunning2 = Math.Max(0, query.Int64(i, "p6168"));
                    var pIdle2 = Math.Max(0, query.Int64(i, "p6170"));

                    // Rows with no equipment code or no read time produce no records.
                    if (code.NotEmpty() && read)
                    {
                        // One validity flag covers both sides. A reset on either side means
                        // neither side has the previous hour subtracted.
                        var valid = true;
                        // Example: side A goes from 500 to 520 while side B goes from 300 to 20.
                        // Side B looks reset, so both records keep their raw values: A has Yield
                        // 520 and B has Yield 20.
                        if (cYield < pYield) valid = false;
                        else if (cNoGood < pNoGood) valid = false;
                        else if (cYield2 < pYield2) valid = false;
                        else if (cNoGood2 < pNoGood2) valid = false;

                        // The ledger record found here serves only as a template. It is not added
                        // to the result itself.
                        if (mapping.TryGetValue(code, out var origin))
                        {
                            // A fresh record is built per side. Copying the period and identity
                            // fields from the ledger row lets both sides share the same device
                            // code, and DeviceSide tells them apart.
                            var left = new DeviceHourlyInfo
                            {
                                Store = origin.Store,
                                AreaNo = origin.AreaNo,
                                Begin = origin.Begin,
                                End = origin.End,
                                Moment = origin.Moment,
                                TypeCode = origin.TypeCode,
                                TypeName = origin.TypeName,
                                DeviceCode = origin.DeviceCode,
                                DeviceName = origin.DeviceName,
                                DeviceSide = "A",
                                ReadStamp = read.Value.Stamp(),
                                ReadLucid = read.Value.Lucid(true, true, true, true),
                                Cycle = cCycle,
                                Yield = cYield,
                                NoGood = cNoGood,
                                Preparing = cPreparing1 + cPreparing2,
                                Fault = cFault,
                                Running = cRunning,
                                Idle = cIdle,
                                OkAccum = cYield,
                                NgAccum = cNoGood,
                                PreparingAccum = cPreparing1 + cPreparing2,
                                FaultAccum = cFault,
                                RunningAccum = cRunning,
                                IdleAccum = cIdle,
                            };
                            // Only the hourly fields are reduced. The Accum fields set above keep
                            // the raw current values.
                            if (valid)
                            {
                                left.Yield -= pYield;
                                left.NoGood -= pNoGood;
                                // Side A's preparing time is its loading and unloading wait,
                                // registers D6062 and D6064, so the previous values of the same
                                // two registers are subtracted.
                                left.Preparing -= pPreparing + pPreparing2;
                                left.Fault -= pFault;
                                left.Running -= pRunning;
                                left.Idle -= pIdle;
                            }
                            fetches.Add(left);

                            // Side B is built the same way from the 61xx registers and its own
                            // cycle value.
                            var right = new DeviceHourlyInfo
                            {
                                Store = origin.Store,
                                AreaNo = origin.AreaNo,
                                Begin = origin.Begin,
                                End = origin.End,
                                Moment = origin.Moment,
                                TypeCode = origin.TypeCode,
                                TypeName = origin.TypeName,
                                DeviceCode = origin.DeviceCode,
                                DeviceName = origin.DeviceName,
                                DeviceSide = "B",
                                ReadStamp = read.Value.Stamp(),
                                ReadLucid = read.Value.Lucid(true, true, true, true),
                                Cycle = cCycle2,
                                Yield = cYield2,
                                NoGood = cNoGood2,
                                Preparing = cPreparing3 + cPreparing4,
                                Fault = cFault2,
                                Running = cRunning2,
                                Idle = cIdle2,
                                OkAccum = cYield2,
                                NgAccum = cNoGood2,
                                PreparingAccum = cPreparing3 + cPreparing4,
                                FaultAccum = cFault2,
                                RunningAccum = cRunning2,
                                IdleAccum = cIdle2,
                            };
                            if (valid)
                            {
                                right.Yield -= pYield2;
                                right.NoGood -= pNoGood2;
                                right.Preparing -= pPreparing3 + pPreparing4;
                                right.Fault -= pFault2;
                                right.Running -= pRunning2;
                                right.Idle -= pIdle2;
                            }
                            fetches.Add(right);
                        }
                    }
                }
            }
            // Each matched machine adds exactly two records, so the array length is always even.
            return fetches.ToArray();
        }

        /// <summary>
        /// Reads one reading per XNStringer machine from the current hour only. From registers that
        /// hold a value for each hour of the day, it picks the ones for the hour being processed.
        /// No previous hour is read and nothing is subtracted.
        /// </summary>
        private DeviceHourlyInfo[] FetchScadaTianjin(IDbClient scada, Period period, DeviceHourlyInfo[] devices)
        {
            if (devices.IsEmpty()) return null;
            // This profile reads XNStringer equipment instead. The SQL below filters on the same
            // type code.
            devices = devices.Where(x => x.TypeCode == "XNStringer").ToArray();
            if (devices.IsEmpty()) return null;

            // Unlike the other readers, this query joins the ledger tables and keeps only
            // XNStringer equipment, so every row returned is already of that type. It uses a
            // single window and returns the latest reading of each machine in it, pivoted into one
            // column per register from ZR700 to ZR891.
            var sql = @"
select x.*
from (
    select
        x.equipmentcode,
        x.readtime as readtime,
        max(case x.[address] when 'Status' then x.[data] end) [status],

        -- OK 产量（当天 24 小时）
        max(case x.[address] when 'ZR700' then x.[data] end) zr700,
        max(case x.[address] when 'ZR701' then x.[data] end) zr701,
        max(case x.[address] when 'ZR702' then x.[data] end) zr702,
        max(case x.[address] when 'ZR703' then x.[data] end) zr703,
        max(case x.[address] when 'ZR704' then x.[data] end) zr704,
        max(case x.[address] when 'ZR705' then x.[data] end) zr705,
        max(case x.[address] when 'ZR706' then x.[data] end) zr706,
        max(case x.[address] when 'ZR707' then x.[data] end) zr707,
        max(case x.[address] when 'ZR708' then x.[data] end) zr708,
        max(case x.[address] when 'ZR709' then x.[data] end) zr709,
        max(case x.[address] when 'ZR710' then x.[data] end) zr710,
        max(case x.[address] when 'ZR711' then x.[data] end) zr711,
        max(case x.[address] when 'ZR712' then x.[data] end) zr712,
        max(case x.[address] when 'ZR713' then x.[data] end) zr713,
        max(case x.[address] when 'ZR714' then x.[data] end) zr714,
        max(case x.[address] when 'ZR715' then x.[data] end) zr715,
        max(case x.[address] when 'ZR716' then x.[data] end) zr716,
        max(case x.[address] when 'ZR717' then x.[data] end) zr717,
        max(case x.[address] when 'ZR718' then x.[data] end) zr718,
        max(case x.[address] when 'ZR719' then x.[data] end) zr719,
        max(case x.[address] when 'ZR720' then x.[data] end) zr720,
        max(case x.[address] when 'ZR721' then x.[data] end) zr721,
        max(case x.[address] when 'ZR722' then x.[data] end) zr722,
        max(case x.[address] when 'ZR723' then x.[data] end) zr723,

        -- NG 产量（当天 24 小时）
        max(case x.[address] when 'ZR724' then x.[data] end) zr724,
        max(case x.[address] when 'ZR725' then x.[data] end) zr725,
        max(case x.[address] when 'ZR726' then x.[data] end) zr726,
        max(case x.[address] when 'ZR727' then x.[data] end) zr727,
        max(case x.[address] when 'ZR728' then x.[data] end) zr728,
        max(case x.[address] when 'ZR729' then x.[data] end) zr729,
        max(case x.[address] when 'ZR730' then x.[data] end) zr730,
        max(case x.[address] when 'ZR731' then x.[data] end) zr731,
        max(case x.[address] when 'ZR732' then x.[data] end) zr732,
        max(case x.[address] when 'ZR733' then x.[data] end) zr733,
        max(case x.[address] when 'ZR734' then x.[data] end) zr734,
        max(case x.[address] when 'ZR735' then x.[data] end) zr735,
        max(case x.[address] when 'ZR736' then x.[data] end) zr736,
        max(case x.[address] when 'ZR737' then x.[data] end) zr737,
        max(case x.[address] when 'ZR738' then x.[data] end) zr738,
        max(case x.[address] when 'ZR739' then x.[data] end) zr739,
        max(case x.[address] when 'ZR740' then x.[data] end) zr740,
        max(case x.[address] when 'ZR741' then x.[data] end) zr741,
        max(case x.[address] when 'ZR742' then x.[data] end) zr742,
        max(case x.[address] when 'ZR743' then x.[data] end) zr743,
        max(case x.[address] when 'ZR744' then x.[data] end) zr744,
        max(case x.[address] when 'ZR745' then x.[data] end) zr745,
        max(case x.[address] when 'ZR746' then x.[data] end) zr746,
        max(case x.[address] when 'ZR747' then x.[data] end) zr747,

        -- 当天 0 点：保养时间、维修时间、待机时间、生产时间、换料时间、准备时间
        max(case x.[address] when 'ZR748' then x.[data] end) zr748,
        max(case x.[address] when 'ZR749' then x.[data] end) zr749,
        max(case x.[address] when 'ZR750' then x.[data] end) zr750,
        max(case x.[address] when 'ZR751' then x.[data] end) zr751,
        max(case x.[address] when 'ZR752' then x.[data] end) zr752,
        max(case x.[address] when 'ZR753' then x.[data] end) zr753,

        -- 当天 1 点：保养时间、维修时间、待机时间、生产时间、换料时间、准备时间
        max(case x.[address] when 'ZR754' then x.[data] end) zr754,
        max(case x.[address] when 'ZR755' then x.[data] end) zr755,
        max(case x.[address] when 'ZR756' then x.[data] end) zr756,
        max(case x.[address] when 'ZR757' then x.[data] end) zr757,
        max(case x.[address] when 'ZR758' then x.[data] end) zr758,
        max(case x.[address] when 'ZR759' then x.[data] end) zr759,

        -- 当天 2 点：保养时间、维修时间、待机时间、生产时间、换料时间、准备时间
        max(case x.[address] when 'ZR760' then x.[data] end) zr760,
        max(case x.[address] when 'ZR761' then x.[data] end) zr761,
        max(case x.[address] when 'ZR762' then x.[data] end) zr762,
        max(case x.[address] when 'ZR763' then x.[data] end) zr763,
        max(case x.[address] when 'ZR764' then x.[data] end) zr764,
        max(case x.[address] when 'ZR765' then x.[data] end) zr765,

        -- 当天 3 点：保养时间、维修时间、待机时间、生产时间、换料时间、准备时间
        max(case x.[address] when 'ZR766' then x.[data] end) zr766,
        max(case x.[address] when 'ZR767' then x.[data] end) zr767,
        max(case x.[address] when 'ZR768' then x.[data] end) zr768,
        max(case x.[address] when 'ZR769' then x.[data] end) zr769,
        max(case x.[address] when 'ZR770' then x.[data] end) zr770,
        max(case x.[address] when 'ZR771' then x.[data] end) zr771,

        -- 当天 4 点：保养时间、维修时间、待机时间、生产时间、换料时间、准备时间
        max(case x.[address] when 'ZR772' then x.[data] end) zr772,
        max(case x.[address] when 'ZR773' then x.[data] end) zr773,
        max(case x.[address] when 'ZR774' then x.[data] end) zr774,
        max(case x.[address] when 'ZR775' then x.[data] end) zr775,
        max(case x.[address] when 'ZR776' then x.[data] end) zr776,
        max(case x.[address] when 'ZR777' then x.[data] end) zr777,

        -- 当天 5 点：保养时间、维修时间、待机时间、生产时间、换料时间、准备时间
        max(case x.[address] when 'ZR778' then x.[data] end) zr778,
        max(case x.[address] when 'ZR779' then x.[data] end) zr779,
        max(case x.[address] when 'ZR780' then x.[data] end) zr780,
        max(case x.[address] when 'ZR781' then x.[data] end) zr781,
        max(case x.[address] when 'ZR782' then x.[data] end) zr782,
        max(case x.[address] when 'ZR783' then x.[data] end) zr783,

        -- 当天 6 点：保养时间、维修时间、待机时间、生产时间、换料时间、准备时间
        max(case x.[address] when 'ZR784' then x.[data] end) zr784,
        max(case x.[address] when 'ZR785' then x.[data] end) zr785,
        max(case x.[address] when 'ZR786' then x.[data] end) zr786,
        max(case x.[address] when 'ZR787' then x.[data] end) zr787,
        max(case x.[address] when 'ZR788' then x.[data] end) zr788,
        max(case x.[address] when 'ZR789' then x.[data] end) zr789,

        -- 当天 7 点：保养时间、维修时间、待机时间、生产时间、换料时间、准备时间
        max(case x.[address] when 'ZR790' then x.[data] end) zr790,
        max(case x.[address] when 'ZR791' then x.[data] end) zr791,
        max(case x.[address] when 'ZR792' then x.[data] end) zr792,
        max(case x.[address] when 'ZR793' then x.[data] end) zr793,
        max(case x.[address] when 'ZR794' then x.[data] end) zr794,
        max(case x.[address] when 'ZR795' then x.[data] end) zr795,

        -- 当天 8 点：保养时间、维修时间、待机时间、生产时间、换料时间、准备时间
        max(case x.[address] when 'ZR796' then x.[data] end) zr796,
        max(case x.[address] when 'ZR797' then x.[data] end) zr797,
        max(case x.[address] when 'ZR798' then x.[data] end) zr798,
        max(case x.[address] when 'ZR799' then x.[data] end) zr799,
        max(case x.[address] when 'ZR800' then x.[data] end) zr800,
        max(case x.[address] when 'ZR801' then x.[data] end) zr801,

        -- 当天 9 点：保养时间、维修时间、待机时间、生产时间、换料时间、准备时间
        max(case x.[address] when 'ZR802' then x.[data] end) zr802,
        max(case x.[address] when 'ZR803' then x.[data] end) zr803,
        max(case x.[address] when 'ZR804' then x.[data] end) zr804,
        max(case x.[address] when 'ZR805' then x.[data] end) zr805,
        max(case x.[address] when 'ZR806' then x.[data] end) zr806,
        max(case x.[address] when 'ZR807' then x.[data] end) zr807,

        -- 当天 10 点：保养时间、维修时间、待机时间、生产时间、换料时间、准备时间
        max(case x.[address] when 'ZR808' then x.[data] end) zr808,
        max(case x.[address] when 'ZR809' then x.[data] end) zr809,
        max(case x.[address] when 'ZR810' then x.[data] end) zr810,
        max(case x.[address] when 'ZR811' then x.[data] end) zr811,
        max(case x.[address] when 'ZR812' then x.[data] end) zr812,
        max(case x.[address] when 'ZR813' then x.[data] end) zr813,

        -- 当天 11 点：保养时间、维修时间、待机时间、生产时间、换料时间、准备时间
        max(case x.[address] when 'ZR814' then x.[data] end) zr814,
        max(case x.[address] when 'ZR815' then x.[data] end) zr815,
        max(case x.[address] when 'ZR816' then x.[data] end) zr816,
        max(case x.[address] when 'ZR817' then x.[data] end) zr817,
        max(case x.[address] when 'ZR818' then x.[data] end) zr818,
        max(case x.[address] when 'ZR819' then x.[data] end) zr819,

        -- 当天 12 点：保养时间、维修时间、待机时间、生产时间、换料时间、准备时间
        max(case x.[address] when 'ZR820' then x.[data] end) zr820,
        max(case x.[address] when 'ZR821' then x.[data] end) zr821,
        max(case x.[address] when 'ZR822' then x.[data] end) zr822,
        max(case x.[address] when 'ZR823' then x.[data] end) zr823,
        max(case x.[address] when 'ZR824' then x.[data] end) zr824,
        max(case x.[address] when 'ZR825' then x.[data] end) zr825,

        -- 当天 13 点：保养时间、维修时间、待机时间、生产时间、换料时间、准备时间
        max(case x.[address] when 'ZR826' then x.[data] end) zr826,
        max(case x.[address] when 'ZR827' then x.[data] end) zr827,
        max(case x.[address] when 'ZR828' then x.[data] end) zr828,
        max(case x.[address] when 'ZR829' then x.[data] end) zr829,
        max(case x.[address] when 'ZR830' then x.[data] end) zr830,
        max(case x.[address] when 'ZR831' then x.[data] end) zr831,

        -- 当天 14 点：保养时间、维修时间、待机时间、生产时间、换料时间、准备时间
        max(case x.[address] when 'ZR832' then x.[data] end) zr832,
        max(case x.[address] when 'ZR833' then x.[data] end) zr833,
        max(case x.[address] when 'ZR834' then x.[data] end) zr834,
        max(case x.[address] when 'ZR835' then x.[data] end) zr835,
        max(case x.[address] when 'ZR836' then x.[data] end) zr836,
        max(case x.[address] when 'ZR837' then x.[data] end) zr837,

        -- 当天 15 点：保养时间、维修时间、待机时间、生产时间、换料时间、准备时间
        max(case x.[address] when 'ZR838' then x.[data] end) zr838,
        max(case x.[address] when 'ZR839' then x.[data] end) zr839,
        max(case x.[address] when 'ZR840' then x.[data] end) zr840,
        max(case x.[address] when 'ZR841' then x.[data] end) zr841,
        max(case x.[address] when 'ZR842' then x.[data] end) zr842,
        max(case x.[address] when 'ZR843' then x.[data] end) zr843,

        -- 当天 16 点：保养时间、维修时间、待机时间、生产时间、换料时间、准备时间
        max(case x.[address] when 'ZR844' then x.[data] end) zr844,
        max(case x.[address] when 'ZR845' then x.[data] end) zr845,
        max(case x.[address] when 'ZR846' then x.[data] end) zr846,
        max(case x.[address] when 'ZR847' then x.[data] end) zr847,
        max(case x.[address] when 'ZR848' then x.[data] end) zr848,
        max(case x.[address] when 'ZR849' then x.[data] end) zr849,

        -- 当天 17 点：保养时间、维修时间、待机时间、生产时间、换料时间、准备时间
        max(case x.[address] when 'ZR850' then x.[data] end) zr850,
        max(case x.[address] when 'ZR851' then x.[data] end) zr851,
        max(case x.[address] when 'ZR852' then x.[data] end) zr852,
        max(case x.[address] when 'ZR853' then x.[data] end) zr853,
        max(case x.[address] when 'ZR854' then x.[data] end) zr854,
        max(case x.[address] when 'ZR855' then x.[data] end) zr855,

        -- 当天 18 点：保养时间、维修时间、待机时间、生产时间、换料时间、准备时间
        max(case x.[address] when 'ZR856' then x.[data] end) zr856,
        max(case x.[address] when 'ZR857' then x.[data] end) zr857,
        max(case x.[address] when 'ZR858' then x.[data] end) zr858,
        max(case x.[address] when 'ZR859' then x.[data] end) zr859,
        max(case x.[address] when 'ZR860' then x.[data] end) zr860,
        max(case x.[address] when 'ZR861' then x.[data] end) zr861,

        -- 当天 19 点：保养时间、维修时间、待机时间、生产时间、换料时间、准备时间
        max(case x.[address] when 'ZR862' then x.[data] end) zr862,
        max(case x.[address] when 'ZR863' then x.[data] end) zr863,
        max(case x.[address] when 'ZR864' then x.[data] end) zr864,
        max(case x.[address] when 'ZR865' then x.[data] end) zr865,
        max(case x.[address] when 'ZR866' then x.[data] end) zr866,
        max(case x.[address] when 'ZR867' then x.[data] end) zr867,

        -- 当天 20 点：保养时间、维修时间、待机时间、生产时间、换料时间、准备时间
        max(case x.[address] when 'ZR868' then x.[data] end) zr868,
        max(case x.[address] when 'ZR869' then x.[data] end) zr869,
        max(case x.[address] when 'ZR870' then x.[data] end) zr870,
        max(case x.[address] when 'ZR871' then x.[data] end) zr871,
        max(case x.[address] when 'ZR872' then x.[data] end) zr872,
        max(case x.[address] when 'ZR873' then x.[data] end) zr873,

        -- 当天 21 点：保养时间、维修时间、待机时间、生产时间、换料时间、准备时间
        max(case x.[address] when 'ZR874' then x.[data] end) zr874,
        max(case x.[address] when 'ZR875' then x.[data] end) zr875,
        max(case x.[address] when 'ZR876' then x.[data] end) zr876,
        max(case x.[address] when 'ZR877' then x.[data] end) zr877,
        max(case x.[address] when 'ZR878' then x.[data] end) zr878,
        max(case x.[address] when 'ZR879' then x.[data] end) zr879,

        -- 当天 22 点：保养时间、维修时间、待机时间、生产时间、换料时间、准备时间
        max(case x.[address] when 'ZR880' then x.[data] end) zr880,
        max(case x.[address] when 'ZR881' then x.[data] end) zr881,
        max(case x.[address] when 'ZR882' then x.[data] end) zr882,
        max(case x.[address] when 'ZR883' then x.[data] end) zr883,
        max(case x.[address] when 'ZR884' then x.[data] end) zr884,
        max(case x.[address] when 'ZR885' then x.[data] end) zr885,

        -- 当天 23 点：保养时间、维修时间、待机时间、生产时间、换料时间、准备时间
        max(case x.[address] when 'ZR886' then x.[data] end) zr886,
        max(case x.[address] when 'ZR887' then x.[data] end) zr887,
        max(case x.[address] when 'ZR888' then x.[data] end) zr888,
        max(case x.[address] when 'ZR889' then x.[data] end) zr889,
        max(case x.[address] when 'ZR890' then x.[data] end) zr890,
        max(case x.[address] when 'ZR891' then x.[data] end) zr891


    from (
        select y.* from (
            select equipmentcode, max(readtime) as readtime
            from scada2_commonhistorydata
            where readtime >= @begin and readtime < @end
            group by equipmentcode
        ) x
        left join scada2_commonhistorydata y on x.equipmentcode = y.equipmentcode and x.readtime = y.readtime
    ) x
    group by equipmentcode, readtime
) x
left join fmm_equipment y on x.equipmentcode = y.code
left join fmm_equipmenttype z on y.equipmenttypeid = z.id
where z.code = 'XNStringer'
";
            // Only the current hour's window is bound. @begin is inclusive and @end is exclusive,
            // as in the SQL.
            var parameters = new Dictionary<string, Object>
            {
                { "@begin", period.BeginDateTime },
                { "@end", period.EndDateTime },
            };

            // 结果
            int index = period.BeginDateTime.Hour;
            // OK output is at ZR700 + hour and NG output at ZR724 + hour. For the 14:00 period
            // these are ZR714 and ZR738.
            int length1 = 700 + index;
            // The hour runs from 0 to 23, so these indexes stay within the 24 OK columns and the
            // 24 NG columns. Hour 23 reads ZR723 and ZR747.
            int length2 = 724 + index;
            // At most one record per device is added here.
            var fetches = new List<DeviceHourlyInfo>(devices.Length);
            using (var query = scada.Query(sql, parameters))
            {
                // A failed query returns null, which ends the hour in Scada before Save.
                if (!query.Success) return null;
                for (var i = 0; i < query.Rows; i++)
                {
                    // This query names its columns equipmentcode, readtime and status, instead of
                    // the c-prefixed names used by the other readers.
                    var code = query.Text(i, "equipmentcode");
                    var read = query.DateTime(i, "readtime");
                    var status = query.Text(i, "status");
                    // Unlike the XDStringer readers, these counts are not clamped at zero and no
                    // previous value is subtracted from them.
                    var yield = query.Int64(i, $"zr{length1}");
                    var noGood = query.Int64(i, $"zr{length2}");
                    // Each hour has a block of six time registers starting at ZR748 + hour × 6.
                    // For 14:00 the block runs from ZR832 to ZR837.
                    var length4 = 748 + index * 6;
                    // Hour 23 gives a block from ZR886 to ZR891, the last columns the query
                    // returns.
                    var preparing1 = query.Double(i, $"zr{length4}");
                    var preparing2 = query.Double(i, $"zr{length4 + 1}");
                    var fault = query.Double(i, $"zr{length4 + 2}");
                    var running = query.Double(i, $"zr{length4 + 3}");
                    var idle = query.Double(i, $"zr{length4 + 4}");
                    var lead = query.Double(i, $"zr{length4 + 5}");
                    var sYield = yield;
                    var sNoGood = noGood;
                    // Following the register order in the SQL comments, offsets 5 and 4 are summed
                    // into Preparing, offset 1 goes to Fault, offset 3 to Running, and offsets 2
                    // and 0 are summed into Idle.
                    var sPreparing = lead + idle;
                    var sFault = preparing2;
                    var sRunning = running;
                    // Example for 14:00: Preparing is ZR837 + ZR836, Fault is ZR833, Running is
                    // ZR835, and Idle is ZR834 + ZR832.
                    var sIdle = fault + preparing1;
                    // The values above are computed for every row, but only rows with an equipment
                    // code and a read time reach the device lookup.
                    if (code.NotEmpty() && read)
                    {
                        // 根据设备代码找到对应的设备
                        var device = devices.FindAll(x => x.DeviceCode == code);
                        // A row whose code is not among the filtered devices is skipped without a
                        // log entry.
                        if (device.Length < 1)
                        {
                            continue;
                        }
                        // When two ledger entries share the code, the row is logged and skipped,
                        // so neither entry receives values.
                        if (device.Length > 1)
                        {
                            Logger.Write(this, GalvevexScada, $"设备代码【{code}】存在多条记录，无法赋值。");
                            continue;
                        }

                        // The ledger object is filled in place, so the record keeps the period
                        // fields that EnumScada set.
                        device[0].ReadStamp = read.Value.Stamp();
                        device[0].ReadLucid = read.Value.Lucid(true, true, true, true);
                        device[0].Yield = sYield;
                        device[0].NoGood = sNoGood;
                        device[0].Preparing = sPreparing;
                        device[0].Fault = sFault;
                        device[0].Running = sRunning;
                        device[0].Idle = sIdle;

                        // The query yields one row per machine, so each device is added once.
                        fetches.Add(device[0]);
                    }
                }
            }

            // This profile stores each side as its own equipment, and the loop folds the pairs
            // into one device code plus a side. Only records with no side yet are changed.
            if (OneProgram.ProfileName == "tordedor")
            {
                // The renaming works on the objects already in the list, so the codes and sides
                // changed here are what Save later matches and writes.
                foreach (var item in fetches)
                {
                    // A record that already has a side is left as it is.
                    if (!item.DeviceSide.NotEmpty())
                    {
                        var code = item.DeviceCode;
                        if (!code.IsEmpty())
                        {
                            switch (code)
                            {
                                // The odd-numbered codes keep their name and only gain the side
                                // "left".
                                case "Stringer01":
                                case "Stringer03":
                                case "Stringer05":
                                case "Stringer07":
                                    item.DeviceSide = "left";
                                    break;

                                // The even-numbered stringer becomes the right side of the
                                // odd-numbered code before it, so both records end up under the
                                // same DeviceCode.
                                case "Stringer02":
                                    item.DeviceCode = "Stringer01";
                                    item.DeviceSide = "right";
                                    break;
                                case "Stringer04":
                                    item.DeviceCode = "Stringer03";
                                    item.DeviceSide = "right";
                                    break;
                                case "Stringer06":
                                    item.DeviceCode = "Stringer05";
                                    item.DeviceSide = "right";
                                    break;
                                case "Stringer08":
                                    item.DeviceCode = "Stringer07";
                                    item.DeviceSide = "right";
                                    break;

                                // Other codes ending in L or R are split at the last character.
                                // For example, "Stringer09L" becomes code "Stringer09" and side
                                // "L". Codes with any other last character are left as they are.
                                default:
                                    // The IsEmpty check above guarantees the code has at least one
                                    // character here, so length - 1 is a valid index.
                                    var length = code.Length;
                                    var lastChar = code[length - 1];
                                    if (lastChar == 'L' || lastChar == 'R')
                                    {
                                        var deviceCode = code.Substring(0, length - 1);
                                        var deviceSide = code.Substring(length - 1);
                                        item.DeviceCode = deviceCode;
                                        item.DeviceSide = deviceSide;
                                    }
                                    break;
                            }
                        }
                    }
                }
            }

            // For the other per-hour profile, the records come back as filled above, with their
            // sides untouched.
            return fetches.ToArray();
        }
    }
}
