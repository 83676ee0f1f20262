/*
 * Copies laminator data for the current shift into the report database, but only on the three
 * listed profiles. It first works out which shift the construction time falls in. That shift match
 * sets the instance fields _year, _month, _day, _shift, _begin and _end, which every later step
 * reads, so MatchShift must run before the readers. Realtime cavity parameters and per-device
 * shift yields are then merged into one row per device for that shift, and each row is either
 * updated or inserted. Last, alarms above the highest stored alarm id are copied across, with
 * their name and message looked up in the alarm code table.
 */
using Apewer;
using Apewer.Source;
using One.Laminator;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace One.MesReport.Cron
{
    /// <summary>
    /// [briberex] 层压机看板。
    /// </summary>
    [Cron(20)]
    public class 层压机看板
    {
        /// <summary>
        /// briberex
        /// </summary>
        public 层压机看板()
        {
            var profile = OneProgram.ProfileName;
            // Any other profile returns at once, before the lock is taken or a connection is
            // opened.
            if (profile != "tordedor" && profile != "telratra" && profile != "quadaro") { return; }

            // The lock object is static, so runs from overlapping instances take turns; the shift
            // fields it guards are still per instance.
            lock (_locker)
            {
                using (var laminator = OneProgram.GetSource("GalvevexLaminator", true))
                {
                    using (var report = OneSources.MesReport(true))
                    {
                        // When no shift matches, neither the machine rows nor the alarms are
                        // touched, and both using blocks still close their sources.
                        if (!MatchShift(laminator)) { return; }

                        获取层压机状态和当前班次的产量(laminator, report);
                        获取报警信息(laminator, report);
                    }
                }
            }
        }

        /// <summary>
        /// 获取 层压机实时数据 表的最近一批数据并按层压机保存在分班次表。
        /// </summary>
        private void 获取层压机状态和当前班次的产量(IDbClient laminator, IDbClient report)
        {
            // Entries are keyed by device code plus cavity, so a device running both cavities
            // gives two entries, and both of them land on that device's single shift row below.
            var realtimes = ReadRealtime(laminator);                    // 实时数据。层压机 ID -> 层压机实时数据。
            if (realtimes == null) { this.Write("未能获取实时数据，返回为 NULL 值。"); }
            else if (realtimes.Count < 1) { this.Write("未能获取实时数据，返回 0 行。"); }

            // Rows already stored for this shift come back flagged Saved and keyed by device code,
            // so they are updated rather than inserted a second time.
            var shiftlys = ReadSaved(report);                           // 分班次表中已有的数据

            // 添加空白行。

            foreach (var e in realtimes)
            {
                var device = e.Value.EquipmentCode;
                // A device seen in realtime data but not yet stored gets one new row stamped with
                // the matched shift date; its first cavity entry creates the row and its second
                // finds it.
                if (!shiftlys.ContainsKey(device))
                {
                    var r = e.Value;
                    var nr = new LaminatorShiftlyInfo()                     // 添加空白行。
                    {
                        Device = r.EquipmentCode,
                        Year = _year,
                        Month = _month,
                        Day = _day,
                        Shift = _shift,
                        IsNew = true
                    };
                    shiftlys.Add(device, nr);
                }
            }

            // 更新层压机工艺参数。

            foreach (var e in realtimes)
            {
                var device = e.Value.EquipmentCode;
                if (shiftlys.ContainsKey(device))
                {
                    var r = e.Value;
                    var sr = shiftlys[device];
                    // Cavity 1 fills the B1 columns and cavity 2 the B2 columns; any other cavity
                    // number leaves the row's parameters as they were. Example: entries D/1 and
                    // D/2 both write into device D's row, one into each column set.
                    var cvt = r.Cavity.Int32();                     // 型腔号
                    if (cvt == 1)
                    {
                        sr.B1Status = r.Status;                     // 状态
                        sr.B1Duration = r.LaminateTimeValue.Double();    // 层压时间
                        sr.B1Temp = r.TemperatureSettingValue.Double();  // 层压温度
                        sr.B1HotFurnaceTemp = r.HotFurnaceTemperature.Double();  // 热炉温度
                        sr.B1VacuumDuration = r.VacuumTimeValue.Double();    // 抽真空时间
                        sr.B1Pressure1 = r.Pressure1SettingValue.Double();   // 压力_1
                        sr.B1Pressure2 = r.Pressure2SettingValue.Double();   // 压力_2
                        sr.B1Pressure3 = r.Pressure3SettingValue.Double();   // 压力_3
                        sr.SettedB1 = true;
                    }
                    if (cvt == 2)
                    {
                        sr.B2Status = r.Status;                     // 状态
                        sr.B2Duration = r.LaminateTimeValue.Double();    // 层压时间
                        sr.B2Temp = r.TemperatureSettingValue.Double();  // 层压温度
                        sr.B2HotFurnaceTemp = r.HotFurnaceTemperature.Double();  // 热炉温度
                        sr.B2VacuumDuration = r.VacuumTimeValue.Double();    // 抽真空时间
                        sr.B2Pressure1 = r.Pressure1SettingValue.Double();   // 压力_1
                        sr.B2Pressure2 = r.Pressure2SettingValue.Double();   // 压力_2
                        sr.B2Pressure3 = r.Pressure3SettingValue.Double();   // 压力_3
                        sr.SettedB2 = true;
                    }
                }
            }

            // 更新层压机产量。

            var yields = ReadYield(laminator);                          // 读取各层压机本班次的产量
            // Counts only reach devices that already have a row, meaning rows stored earlier or
            // devices present in the current realtime data; counts for any other device are
            // dropped.
            foreach (var c in yields)
            {
                var device = c.Key;
                var yield = c.Value;
                if (shiftlys.ContainsKey(device))
                {
                    var record = shiftlys[device];
                    record.Yield = yield;
                    // The stamp uses _now, the time the instance was created, not the moment the
                    // row is written.
                    record.YieldStamp = _now.Stamp();       // 更新一下产量更新时间
                    record.SettedYield = true;
                }
            }

            // 保存到数据库。

            int inserts = 0;
            int updates = 0;

            foreach (var r in shiftlys.Values)
            {
                // Rows whose Setted flag is off are skipped. Saved chooses Update for rows read
                // back from the table and Insert for rows created above.
                if (r.Setted)
                {
                    var msg = r.Saved ? report.Update(r) : report.Insert(r);
                    if (msg.NotEmpty()) { this.Write(msg); }
                    if (r.Saved) { updates++; }  // 更新的行数
                    else { inserts++; }  // 新增的行数
                }
            }

            this.Write($"本次执行更新 {updates} 行，新增 {inserts} 行。");
        }

        /// <summary>
        /// 获取 层压机报警信息 表的新增数据并保存。
        /// </summary>
        private void 获取报警信息(IDbClient laminator, IDbClient report)
        {
            var id = 0L;
            // The highest stored alarm id is found by sorting descending and taking the first
            // value; it marks which source alarms count as new.
            var sql = "select _id from laminator_alarm order by _id desc";
            using (var query = report.Query(sql))
            {
                if (!query.Success)
                {
                    this.Write("无法获取最新报警信息 ID：" + query.Message);
                    return;
                }
                id = query.Int64();
            }

            // Only alarms newer than one day before _now are read, so an older alarm is never
            // copied even when its id is above the stored maximum.
            var ymd = _now.AddDays(-1.0D).Lucid(true, true, true);

            var alarms = laminator.Query<EquipmentAlarm>($"select * from EquipmentAlarm where id > {id} and AlarmTime > '{ymd}' order by id; ");
            if (alarms.IsEmpty()) { return; }

            var codes = laminator.Query<AlarmCode>("select * from AlarmCode; ");
            // Without the code table no alarm is saved in this run; the stored maximum does not
            // move, so the same alarms are tried again next run while they stay inside the one-day
            // window.
            if (codes.IsEmpty()) { return; }

            var dictCode = codes.Dictify(x => x.Code);

            int success = 0;
            foreach (var alarm in alarms)
            {
                var record = new LaminatorAlarm
                {
                    Id = alarm.ID,
                    Device = alarm.EquipmentCode,
                    Code = alarm.AlarmCode,
                    Stamp = alarm.AlarmTime.Stamp(),
                    Lucid = alarm.AlarmTime.Lucid(true, true, true, true),
                    Handled = alarm.IsHandled,
                    HandledStamp = alarm.HandleTime.Stamp(),
                    HandledLucid = alarm.HandleTime.Lucid(true, true, true, true)
                };
                // An alarm whose code is missing from the table is still saved, only without Name
                // and Message.
                if (record.Code.NotEmpty() && dictCode.ContainsKey(record.Code))
                {
                    var code = dictCode[record.Code];
                    record.Name = code.Name;        // 这里是报警的英文名。
                    record.Message = code.Message;  // Code 表中另有一个字段 `Description` 是备注。
                }

                // Alarms are read in id order, so stopping at the first failed insert keeps the
                // stored maximum below every unsaved alarm, and the next run resumes from there.
                var msg = report.Insert(record);
                if (msg.NotEmpty())
                {
                    this.Write("保存报警信息失败", msg);
                    return;
                }
                success++;
            }
            this.Write($"获取 {id} 后的报警信息，保存了 {success} 行。");
        }

        /// <summary>
        /// 匹配当前班次的起止时间。
        /// </summary>
        private bool MatchShift(IDbClient laminator)
        {
            // Shift definitions are read from the laminator source, using the table name declared
            // on the Shift type.
            var table = TableAttribute.Parse<Shift>().Name;
            var sql = $"select * from {(table)}; ";
            var shifts = laminator.Query<Shift>(sql);
            if (shifts.Length < 1)
            {
                this.Write("没有从数据库获取到班次。");
                return false;
            }

            var matched = false;
            foreach (var shift in shifts)
            {
                // A shift with a missing time, or a time without an hour:minute pair, is skipped;
                // anything after the minutes is ignored.
                if (shift.StartTime.IsEmpty() || shift.EndTime.IsEmpty()) { continue; }

                var gain = shift.StartTime.Split(':');
                if (gain.Length < 2) { continue; }
                var lose = shift.EndTime.Split(':');
                if (lose.Length < 2) { continue; }

                var gainHour = gain[0].Int32();
                var gainMinute = gain[1].Int32();
                var loseHour = lose[0].Int32();
                var loseMinute = lose[1].Int32();

                // 白班 07:45:00 ~ 20:00。
                // 晚班 19:45:00 ~ 08:00。

                var isOverday = shift.IsOverday.Boolean();
                // Both boundaries are built on today's date. An overnight shift is then tested
                // against two windows: one that began yesterday and ends today, and one that
                // begins today and ends tomorrow.
                var gainTime = new DateTime(_now.Year, _now.Month, _now.Day, gainHour, gainMinute, 0, 0);
                var loseTime = new DateTime(_now.Year, _now.Month, _now.Day, loseHour, loseMinute, 0, 0);
                var earlyGainTime = gainTime.AddDays(-1.0D);
                var lateLoseTime = loseTime.AddDays(1.0D);
                if (isOverday)
                {
                    // Example for the night shift 19:45 ~ 08:00 on day D: at 03:00 the window runs
                    // from 19:45 on D-1 to 08:00 on D, so the shift date becomes D-1.
                    if (_now >= earlyGainTime && _now < loseTime)
                    {
                        // The date stored comes from the day the shift started, which is the day
                        // before when the window started yesterday.
                        _year = earlyGainTime.Year;
                        _month = earlyGainTime.Month;
                        _day = earlyGainTime.Day;
                        _begin = earlyGainTime;
                        _end = loseTime;
                        _shift = shift.ShiftValue;
                        return true;
                    }
                    else if (_now >= gainTime && _now < lateLoseTime)
                    {
                        _year = gainTime.Year;
                        _month = gainTime.Month;
                        _day = gainTime.Day;
                        _begin = gainTime;
                        _end = lateLoseTime;
                        _shift = shift.ShiftValue;
                        return true;
                    }
                }
                else if (_now >= gainTime && _now < loseTime)
                {
                    _year = gainTime.Year;
                    _month = gainTime.Month;
                    _day = gainTime.Day;
                    _begin = gainTime;
                    _end = loseTime;
                    _shift = shift.ShiftValue;
                    return true;
                }
            }

            if (matched) { return true; }
            this.Write("无法判断班次信息。");
            return false;
        }

        /// <summary>
        /// 读取已保存的用于更新使用。返回以层压机编号为键的字典集合。
        /// </summary>
        private Dictionary<string, LaminatorShiftlyInfo> ReadSaved(IDbClient report)       // 读取分班次表
        {
            var table = TableAttribute.Parse<LaminatorShiftlyInfo>().Name;
            // Only rows with _flag = 1 for the matched date and shift are read; single quotes in
            // the shift value are doubled so it stays a single SQL string literal.
            var selects = $"select * from {table} where _flag = 1 and _year = {_year} and _month = {_month} and _day = {_day} and _shift = '{(_shift ?? "").Replace("'", "''")}'; ";
            // A null result becomes an empty array, so the marking and keying below still run.
            var result = report.Query<LaminatorShiftlyInfo>(selects) ?? new LaminatorShiftlyInfo[0];
            foreach (var r in result) { r.Saved = true; }
            return result.Dictify(x => x.Device);
        }

        /// <summary>
        /// 读取实时表数据。返回以层压机编号和型腔号为键的字典集合。
        /// </summary>
        private Dictionary<string, LaminatorRealData> ReadRealtime(IDbClient laminator)        // 读取实时表
        {
            var table = TableAttribute.Parse<LaminatorRealData>().Name;
            var ymdhns = _now.Lucid(true, true, true);
            // The lower bound is built from _now alone, so only rows whose phasetime is above that
            // text are read.
            var selects = $"select * from {table} where phasetime > '{ymdhns}'; ";
            var query = laminator.Query<LaminatorRealData>(selects);

            // 只保留状态不为 0 的记录。
            var receiver = new List<LaminatorRealData>();
            // Rows with status 0 are dropped, so an idle cavity neither creates a shift row nor
            // overwrites stored parameters.
            foreach (var q in query) { if (q.Status.Int32() != 0) { receiver.Add(q); } }

            // The list is keyed by equipment code and cavity, so both cavities of a device are kept.
            return receiver.Dictify(x => x.EquipmentCode.IsEmpty() ? null : x.EquipmentCode + "/" + x.Cavity);
        }

        /// <summary>
        /// 读取班次产量。返回以层压机编号为键的字典集合。
        /// </summary>
        private Dictionary<string, int> ReadYield(IDbClient laminator)             // 读取层压机本班次的产量
        {
            var yyyyMMddHHmmss1 = _begin.Lucid(true, true, false);
            var yyyyMMddHHmmss2 = _end.Lucid(true, true, false);
            var table = TableAttribute.Parse<LaminatorData>().Name;
            // The window is half-open, from _begin inclusive to _end exclusive, so a record
            // stamped exactly at the end belongs to the next shift.
            var query = $"select equipmentcode, count(*) from {table} where PhaseTime >= '{yyyyMMddHHmmss1}' and PhaseTime < '{yyyyMMddHHmmss2}' group by equipmentcode; ";

            var counts = new Dictionary<string, int>();

            using (var rows = laminator.Query(query))
            {
                for (int i = 0; i < rows.Rows; i++)
                {
                    var device = rows.Text(i, 0);
                    var count = rows.Text(i, 1).Int32();
                    // Grouping gives one row per equipment code; a row with an empty code is
                    // skipped.
                    if (device.NotEmpty()) { counts.Add(device, count); }
                }
            }

            return counts;
        }

        /// <summary>
        /// Shared by every instance, so it serializes whole runs.
        /// </summary>
        private static object _locker = new object();
        /// <summary>
        /// Set by MatchShift; together with _shift these identify the shift row in the report table
        /// and are stamped on new rows.
        /// </summary>
        private int _year;
        private int _month;
        private int _day;
        /// <summary>
        /// Set by MatchShift as the start and end of the shift window used to count yield.
        /// </summary>
        private DateTime _begin;
        private DateTime _end;
        private string _shift;
        /// <summary>
        /// Captured when the instance is created, before the constructor body runs, so every
        /// comparison and window in one run uses this single value.
        /// </summary>
        private DateTime _now = DateTime.Now;
    }
}
