/*
 * Builds per-shift welding-machine OEE report rows. It first reads the rows already stored for the
 * current shift, then adds a blank row for each device in the SCADA equipment table that lacks
 * one. Each row is filled from the device's latest pivoted register snapshot in the shift.
 * Cumulative counters are reduced to this shift's amounts by subtracting the previous shift's last
 * snapshot. Counts of Status samples yield time activation, which combines with performance and
 * good rate into OEE. Stored rows are then updated and new rows inserted.
 */
using System;
using System.Collections.Generic;
using Apewer;
using Apewer.Source;
namespace One.MesReport.Cron
{
    /// <summary>
    ///     焊接机看板（valbenex）。
    /// </summary>
    [Cron(10)]
    public class 焊接机看板_瞩日
    {
        /// <summary>
        /// The constructor does all the work. For profiles other than the two listed it returns
        /// without touching any database. Otherwise it opens the report source and the SCADA
        /// source, runs one Fetch for the present moment, and disposes both when Fetch returns or
        /// throws.
        /// </summary>
        public 焊接机看板_瞩日()
        {
            var profile = One.OneProgram.ProfileName;
            if (profile != "valbenex" && profile != "quadaro") return;
            // Both sources live only inside these using blocks, so Fetch must finish every read
            // and write before they close.
            using (var report = One.OneProgram.GetSource("mes_report"))
            using (var main = One.OneProgram.GetSource("GalvevexSCADA"))
            {
                Fetch(main, report, DateTime.Now);
            }
        }

        /// <summary>
        /// The steps must run in this order. Report rows are collected and completed with missing
        /// devices before the configs are applied, so stored and new rows alike receive properties.
        /// Only then are SCADA snapshots and status counts read and turned into figures. The final
        /// loop is the only place anything is written, so every early return leaves the report
        /// table unchanged.
        /// </summary>
        void Fetch(IDbClient huliscada, IDbClient mesreport, DateTime moment)
        {
            // The previous shift is found by parsing the instant one second before the current
            // shift begins, so it is always the shift immediately before, whatever its length.
            var current = OeeShift.Parse(moment);
            var prev = OeeShift.Parse(current.BeginDT.AddSeconds(-1));

            // 读取当前日志。
            var reportList = ReadReport(mesreport, current);
            if (reportList == null) return;
            // Keyed by device code so the device loop can tell which devices already have a stored
            // row for this shift.
            var reports = reportList.Dictify(x => x.Code);

            // 读取设备名。补充未准备记录的设备。
            var device = Devices(huliscada);
            // With no devices nothing is added or written; the run logs and ends.
            if (device.IsEmpty())
            {
                Logger.Write("未找到任何设备。");
                return;
            }
            foreach (var item in device)
            {
                // Only devices lacking a stored row get a new one, stamped with the current
                // shift's date, name and boundaries. Stored rows keep their values until refreshed
                // below.
                if (!reports.ContainsKey(item.Code))
                {
                    var report = new OeeWeldingMachine();
                    report.Year = current.Year;
                    report.Month = current.Month;
                    report.Day = current.Day;
                    report.Shift = current.Name;
                    report.ShiftBegin = current.Begin;
                    report.ShiftEnd = current.End;
                    report.Code = item.Code;
                    report.Name = item.Name;
                    reports.Add(item.Code, report);
                }
            }
            // Rebuilt from the dictionary so the array holds both stored and new rows; every later
            // loop works on this array.
            reportList = reports.Values.List().ToArray();

            // 读取配置。
            var configs = One.MesReport.Device.OeeWelding.ListOeeWeldingConfig();
            // Applied to every row before the figures are computed. The performance ratio below
            // reads StripCapacity from the row and gives zero when it is below one.
            One.MesReport.Device.OeeWelding.SetProperties(reportList, configs);

            // 读取当前和之前的记录。
            var curr = ReadHistory(huliscada, current).Dictify(x => x.EquipmentCode);
            if (curr == null) return;
            var prev1 = ReadHistory(huliscada, prev).Dictify(x => x.EquipmentCode);
            if (prev1 == null) return;

            // 读取捞片时间。
            var status = QueryStatus(huliscada, current);

            // Popluate reports.
            foreach (var report in reportList)
            {
                var equipmentCode = report.Code;

                OeeWeldingMachine curr1;
                // A device with no snapshot in the current shift is logged and skipped here. Its
                // row is still written by the save loop, carrying whatever values it already had.
                if (!curr.TryGetValue(equipmentCode, out curr1)) { Logger.Write(this, "缺少当前班次的设备记录", equipmentCode); continue; }
                OeeWeldingMachine prev2;
                // With no previous-shift snapshot, a blank record serves as the baseline for the
                // counter differences.
                if (!prev1.TryGetValue(equipmentCode, out prev2)) prev2 = new OeeWeldingMachine();

                // ReadtimeStamp is derived from the snapshot's Readtime rather than copied from
                // the snapshot's own ReadtimeStamp.
                report.ReadtimeStamp = curr1.Readtime.Stamp();

                // 获取相关实时状态。
                report.EquipmentCode = curr1.EquipmentCode;
                // Register values are copied unchanged from the current snapshot; only the
                // counters used in the OEE block are turned into per-shift differences.
                report.RawStatus = curr1.RawStatus;
                report.D6000 = curr1.D6000;
                report.D6001 = curr1.D6001;
                report.D6002 = curr1.D6002;
                report.D6003 = curr1.D6003;
                report.D6004 = curr1.D6004;
                report.D6005 = curr1.D6005;
                report.D6006 = curr1.D6006;
                report.D6007 = curr1.D6007;
                report.D6008 = curr1.D6008;
                report.D6009 = curr1.D6009;
                report.D6010 = curr1.D6010;
                report.D6011 = curr1.D6011;
                report.D6012 = curr1.D6012;
                report.D6013 = curr1.D6013;
                report.D6014 = curr1.D6014;
                report.D6015 = curr1.D6015;
                report.D6016 = curr1.D6016;
                report.D6017 = curr1.D6017;
                report.D6018 = curr1.D6018;
                report.D6019 = curr1.D6019;
                report.D6020 = curr1.D6020;
                report.D6050 = curr1.D6050;
                report.D6052 = curr1.D6052;
                report.D6054 = curr1.D6054;
                report.D6056 = curr1.D6056;
                report.D6058 = curr1.D6058;
                report.D6060 = curr1.D6060;
                report.D6082 = curr1.D6082;
                report.D6100 = curr1.D6100;
                report.D6101 = curr1.D6101;
                report.D6102 = curr1.D6102;
                report.D6103 = curr1.D6103;
                report.D6104 = curr1.D6104;
                report.D6105 = curr1.D6105;
                report.D6106 = curr1.D6106;
                report.D6107 = curr1.D6107;
                report.D6108 = curr1.D6108;
                report.D6109 = curr1.D6109;
                report.D6110 = curr1.D6110;
                report.D6111 = curr1.D6111;
                report.D6112 = curr1.D6112;
                report.D6113 = curr1.D6113;
                report.D6114 = curr1.D6114;
                report.D6115 = curr1.D6115;
                report.D6116 = curr1.D6116;
                report.D6117 = curr1.D6117;
                report.D6118 = curr1.D6118;
                report.D6119 = curr1.D6119;
                report.D6120 = curr1.D6120;
                report.D6150 = curr1.D6150;
                report.D6152 = curr1.D6152;
                report.D6154 = curr1.D6154;
                report.D6156 = curr1.D6156;
                report.D6158 = curr1.D6158;
                report.D6160 = curr1.D6160;
                report.D6182 = curr1.D6182;
                report.D6200 = curr1.D6200;
                report.D6201 = curr1.D6201;
                report.D6202 = curr1.D6202;
                report.D6203 = curr1.D6203;
                report.D6204 = curr1.D6204;
                report.D6205 = curr1.D6205;
                report.D6206 = curr1.D6206;
                report.D6207 = curr1.D6207;
                report.D6208 = curr1.D6208;
                report.D6209 = curr1.D6209;
                report.D6210 = curr1.D6210;
                report.D6211 = curr1.D6211;
                report.D6233 = curr1.D6233;
                report.D6234 = curr1.D6234;
                report.D6250 = curr1.D6250;
                report.D6270 = curr1.D6270;
                report.D6271 = curr1.D6271;
                report.D6272 = curr1.D6272;
                report.D6273 = curr1.D6273;
                report.D6274 = curr1.D6274;
                report.D6275 = curr1.D6275;
                report.D6276 = curr1.D6276;
                report.D6277 = curr1.D6277;
                report.D6278 = curr1.D6278;
                report.D6279 = curr1.D6279;
                report.D6280 = curr1.D6280;
                report.D6281 = curr1.D6281;
                report.D6282 = curr1.D6282;
                report.D6283 = curr1.D6283;
                report.D6284 = curr1.D6284;
                report.D6285 = curr1.D6285;
                report.D6286 = curr1.D6286;
                report.D6287 = curr1.D6287;
                report.D6288 = curr1.D6288;
                report.D6289 = curr1.D6289;
                report.D6290 = curr1.D6290;
                report.D6291 = curr1.D6291;
                report.D6292 = curr1.D6292;
                report.D6293 = curr1.D6293;
                report.D6062 = curr1.D6062;
                report.D6064 = curr1.D6064;
                report.D6066 = curr1.D6066;
                report.D6068 = curr1.D6068;
                report.D6070 = curr1.D6070;
                report.D6162 = curr1.D6162;
                report.D6164 = curr1.D6164;
                report.D6166 = curr1.D6166;
                report.D6168 = curr1.D6168;
                report.D6170 = curr1.D6170;

                // OEE。
                report.Status = report.RawStatus;
                // Fault, running and idle times each add the A-side and B-side counters, after
                // GetShiftValue has turned each counter into this shift's amount.
                report.Fault = GetShiftValue(curr1.D6066, prev2.D6066) + GetShiftValue(curr1.D6166, prev2.D6166);
                report.Running = GetShiftValue(curr1.D6068, prev2.D6068) + GetShiftValue(curr1.D6168, prev2.D6168);
                report.Idling = GetShiftValue(curr1.D6070, prev2.D6070) + GetShiftValue(curr1.D6170, prev2.D6170);
                // Strip counts come from the A and B production and defect counters, cast to long
                // so the integer overload is used. Example: A at 120 against a baseline of 100,
                // and B at 30 after dropping below its baseline of 80, give 20 + 30 = 50 strips.
                report.StripTotal = GetShiftValue((long)curr1.D6012, (long)prev2.D6012) + GetShiftValue((long)curr1.D6112, (long)prev2.D6112);
                report.StripNG = GetShiftValue((long)curr1.D6013, (long)prev2.D6013) + GetShiftValue((long)curr1.D6113, (long)prev2.D6113);
                // OK strips are total minus defective strips.
                report.StripOK = report.StripTotal - report.StripNG;
                // Duration is the minutes elapsed from the shift's start to current.Moment, not
                // the full shift length.
                var duration1 = (current.Moment - current.BeginDT).TotalMinutes;
                report.Duration = duration1;

                #region 捞片。

                // Sample counts are copied only for status values 0 to 5; any other value counted
                // by QueryStatus is ignored. A device with no Status samples keeps the counts its
                // row already had.
                if (status.ContainsKey(equipmentCode))
                {
                    var dictStatus = status[equipmentCode];
                    if (dictStatus.ContainsKey("0")) report.Status0 = dictStatus["0"];
                    if (dictStatus.ContainsKey("1")) report.Status1 = dictStatus["1"];
                    if (dictStatus.ContainsKey("2")) report.Status2 = dictStatus["2"];
                    if (dictStatus.ContainsKey("3")) report.Status3 = dictStatus["3"];
                    if (dictStatus.ContainsKey("4")) report.Status4 = dictStatus["4"];
                    if (dictStatus.ContainsKey("5")) report.Status5 = dictStatus["5"];
                }

                #endregion

                // OEE。
                var time1 = Convert.ToDouble(report.Status1 + report.Status3 + report.Status5);
                var time2 = Convert.ToDouble(report.Status1 + report.Status3);
                report.TimeActivation = time1 > 0 ? time2 / time1 : 0;
                // Performance is total strips over StripCapacity and is zero when capacity is
                // below one. Good rate is OK strips over total and is zero when no strips were
                // made.
                report.PerfActivation = report.StripCapacity < 1 ? 0 : Convert.ToDouble(report.StripTotal) / Convert.ToDouble(report.StripCapacity);
                report.GoodRate = report.StripTotal > 0 ? Convert.ToDouble(report.StripOK) / Convert.ToDouble(report.StripTotal) : 0;
                // OEE multiplies the three ratios. Example: 0.75 time activation × 0.9 good rate ×
                // 0.8 performance = 0.54.
                report.Oee = report.GoodRate * report.TimeActivation * report.PerfActivation;
            }

            // 更新 / 新建当前班次日志。
            var inserted = 0;
            var updated = 0;
            foreach (var report in reportList)
            {
                // Every row, including those skipped for a missing snapshot, gets the same moment
                // stamp before saving.
                report.Moment = current.Moment.Stamp();
                // Saved is true only for rows loaded by ReadReport. Stored rows are therefore
                // updated, and rows created for missing devices are inserted. An empty error
                // string means success; a failure is logged and the loop goes on.
                if (report.Saved)
                {
                    var err = mesreport.Update(report);
                    if (err.IsEmpty()) updated++;
                    else Logger.Write(this, "更新 " + report.Code + " 失败", err);
                }
                else
                {
                    var err = mesreport.Insert(report);
                    if (err.IsEmpty()) inserted++;
                    else Logger.Write(this, "插入 " + report.Code + " 失败", err);
                }
            }
            Logger.Write(this, string.Format("执行完毕，共 {0} 行，更新 {1} 行，插入 {2} 行。", reportList.Length, updated, inserted));
        }

        /// <summary>
        ///     读取班次运行参数。
        /// </summary>
        static long GetShiftValue(long c, long p)
        {
            // Turns a cumulative counter into this shift's amount. If the counter has not dropped,
            // the result is its difference from the baseline; otherwise the current value is
            // returned as it stands, treating the drop as a restart. Example: 120 against 100
            // gives 20, and 30 against 100 gives 30.
            if (c >= p) return c - p;
            else return c;
        }

        /// <summary>
        ///     读取班次运行参数。
        /// </summary>
        static double GetShiftValue(double c, double p)
        {
            // The same rule for the time counters; equal values give 0.
            if (c >= p) return c - p;
            else return c;
        }

        /// <summary>
        ///     读取班次日志。
        /// </summary>
        OeeWeldingMachine[] ReadReport(IDbClient mesreport, OeeShift shift)
        {
            // Single quotes in the shift name are doubled because the name sits inside a quoted
            // SQL literal. Year, month and day are numbers and go in unquoted.
            var shiftName = shift.Name == null ? null : shift.Name.Replace("'", "''");
            var sql = string.Format("select * from oee_welding_machine where _flag = 1 and _year = {0} and _month = {1} and _day = {2} and _shift = '{3}'", shift.Year, shift.Month, shift.Day, shiftName);
            var rows = mesreport.Query<OeeWeldingMachine>(sql);
            // Marking loaded rows as Saved makes Fetch update them rather than insert them again.
            foreach (var row in rows) row.Saved = true; // 标记已存档。
            return rows;
        }

        /// <summary>
        ///     读取班次记录。
        /// </summary>
        OeeWeldingMachine[] ReadHistory(IDbClient huliscada, OeeShift shift)
        {
            // Shift boundaries are formatted as text and used as a half-open range in the SQL: the
            // begin is included and the end excluded.
            var r1 = shift.BeginDT.Lucid(true, true, true, false);
            var r2 = shift.EndDT.Lucid(true, true, true, false);
            // The innermost query finds each device's latest readtime in the shift and joins back
            // to fetch every address recorded at that instant. The outer query pivots those
            // address/data rows into one column per register with max(case ...). This gives one
            // row per device, readtime and timestamp. Rows sharing a device and readtime but with
            // different timestamps stay separate; the loop below resolves them.
            var query = @"
select
    x.equipmentcode, x.readtime, x.[timestamp] as readtime_stamp,
    max(case x.[address] when 'Status' then x.[data] end) status,
    max(case x.[address] when 'D6000' then x.[data] end) d6000, --  A助焊剂喷涂频率
    max(case x.[address] when 'D6001' then x.[data] end) d6001, --  A助焊剂喷涂时间
    max(case x.[address] when 'D6002' then x.[data] end) d6002, --  A1灯管焊接时间
    max(case x.[address] when 'D6003' then x.[data] end) d6003, --  A2灯管焊接时间
    max(case x.[address] when 'D6004' then x.[data] end) d6004, --  A3灯管焊接时间
    max(case x.[address] when 'D6005' then x.[data] end) d6005, --  A4灯管焊接时间
    max(case x.[address] when 'D6006' then x.[data] end) d6006, --  A5灯管焊接时间
    max(case x.[address] when 'D6007' then x.[data] end) d6007, --  A6灯管焊接时间
    max(case x.[address] when 'D6008' then x.[data] end) d6008, --  A焊接压针时间
    max(case x.[address] when 'D6009' then x.[data] end) d6009, --  A焊接温度设定值
    max(case x.[address] when 'D6010' then x.[data] end) d6010, --  A单串电池片数
    max(case x.[address] when 'D6011' then x.[data] end) d6011, --  A电池片栅线数
    max(case x.[address] when 'D6012' then x.[data] end) d6012, --  A当班生产总串数
    max(case x.[address] when 'D6013' then x.[data] end) d6013, --  A当班不良串数
    max(case x.[address] when 'D6014' then x.[data] end) d6014, --  不用
    max(case x.[address] when 'D6015' then x.[data] end) d6015, --  A设备状态
    max(case x.[address] when 'D6016' then x.[data] end) d6016, --  A上料状态
    max(case x.[address] when 'D6017' then x.[data] end) d6017, --  A生产周期
    max(case x.[address] when 'D6018' then x.[data] end) d6018, --  A当班不良片数
    max(case x.[address] when 'D6019' then x.[data] end) d6019, --  A当班所用片数
    max(case x.[address] when 'D6020' then x.[data] end) d6020, --  A报警代码
    max(case x.[address] when 'D6050' then x.[data] end) d6050, --  A头焊带长度
    max(case x.[address] when 'D6052' then x.[data] end) d6052, --  A中焊带长度
    max(case x.[address] when 'D6054' then x.[data] end) d6054, --  A尾焊带长度
    max(case x.[address] when 'D6056' then x.[data] end) d6056, --  A电池片间距
    max(case x.[address] when 'D6058' then x.[data] end) d6058, --  A电池串间距
    max(case x.[address] when 'D6060' then x.[data] end) d6060, --  A电池片规格
    max(case x.[address] when 'D6082' then x.[data] end) d6082, --  A平均故障时间间隔s
    max(case x.[address] when 'D6100' then x.[data] end) d6100, --  B助焊剂喷涂频率
    max(case x.[address] when 'D6101' then x.[data] end) d6101, --  B助焊剂喷涂时间
    max(case x.[address] when 'D6102' then x.[data] end) d6102, --  B1灯管焊接时间
    max(case x.[address] when 'D6103' then x.[data] end) d6103, --  B2灯管焊接时间
    max(case x.[address] when 'D6104' then x.[data] end) d6104, --  B3灯管焊接时间
    max(case x.[address] when 'D6105' then x.[data] end) d6105, --  B4灯管焊接时间
    max(case x.[address] when 'D6106' then x.[data] end) d6106, --  B5灯管焊接时间100ms
    max(case x.[address] when 'D6107' then x.[data] end) d6107, --  B6灯管焊接时间
    max(case x.[address] when 'D6108' then x.[data] end) d6108, --  B焊接压针时间
    max(case x.[address] when 'D6109' then x.[data] end) d6109, --  B焊接温度设定值
    max(case x.[address] when 'D6110' then x.[data] end) d6110, --  B单串电池片数
    max(case x.[address] when 'D6111' then x.[data] end) d6111, --  B电池片栅线数
    max(case x.[address] when 'D6112' then x.[data] end) d6112, --  B当班生产总串数
    max(case x.[address] when 'D6113' then x.[data] end) d6113, --  B当班不良串数
    max(case x.[address] when 'D6114' then x.[data] end) d6114, --  不用
    max(case x.[address] when 'D6115' then x.[data] end) d6115, --  B设备状态
    max(case x.[address] when 'D6116' then x.[data] end) d6116, --  B上料状态
    max(case x.[address] when 'D6117' then x.[data] end) d6117, --  B生产周期
    max(case x.[address] when 'D6118' then x.[data] end) d6118, --  B当班不良片数
    max(case x.[address] when 'D6119' then x.[data] end) d6119, --  B当班所用片数
    max(case x.[address] when 'D6120' then x.[data] end) d6120, --  B报警代码
    max(case x.[address] when 'D6150' then x.[data] end) d6150, --  B头焊带长度
    max(case x.[address] when 'D6152' then x.[data] end) d6152, --  B中焊带长度
    max(case x.[address] when 'D6154' then x.[data] end) d6154, --  B尾焊带长度
    max(case x.[address] when 'D6156' then x.[data] end) d6156, --  B电池片间距
    max(case x.[address] when 'D6158' then x.[data] end) d6158, --  B电池串间距
    max(case x.[address] when 'D6160' then x.[data] end) d6160, --  B电池片规格
    max(case x.[address] when 'D6182' then x.[data] end) d6182, --  B平均故障时间间隔s
    max(case x.[address] when 'D6200' then x.[data] end) d6200, --  下料串第1片焊接温度
    max(case x.[address] when 'D6201' then x.[data] end) d6201, --  下料串第2片焊接温度
    max(case x.[address] when 'D6202' then x.[data] end) d6202, --  下料串第3片焊接温度
    max(case x.[address] when 'D6203' then x.[data] end) d6203, --  下料串第4片焊接温度
    max(case x.[address] when 'D6204' then x.[data] end) d6204, --  下料串第5片焊接温度
    max(case x.[address] when 'D6205' then x.[data] end) d6205, --  下料串第6片焊接温度
    max(case x.[address] when 'D6206' then x.[data] end) d6206, --  下料串第7片焊接温度
    max(case x.[address] when 'D6207' then x.[data] end) d6207, --  下料串第8片焊接温度
    max(case x.[address] when 'D6208' then x.[data] end) d6208, --  下料串第9片焊接温度
    max(case x.[address] when 'D6209' then x.[data] end) d6209, --  下料串第10片焊接温度
    max(case x.[address] when 'D6210' then x.[data] end) d6210, --  下料串第11片焊接温度
    max(case x.[address] when 'D6211' then x.[data] end) d6211, --  下料串第12片焊接温度
    max(case x.[address] when 'D6233' then x.[data] end) d6233, --  公共区域报警代码
    max(case x.[address] when 'D6234' then x.[data] end) d6234, --  下料串判定
    max(case x.[address] when 'D6250' then x.[data] end) d6250, --  下料串号
    max(case x.[address] when 'D6270' then x.[data] end) d6270, --  当前小时1
    max(case x.[address] when 'D6271' then x.[data] end) d6271, --  当前小时2
    max(case x.[address] when 'D6272' then x.[data] end) d6272, --  当前小时3
    max(case x.[address] when 'D6273' then x.[data] end) d6273, --  当前小时4
    max(case x.[address] when 'D6274' then x.[data] end) d6274, --  当前小时5
    max(case x.[address] when 'D6275' then x.[data] end) d6275, --  当前小时6
    max(case x.[address] when 'D6276' then x.[data] end) d6276, --  当前小时7
    max(case x.[address] when 'D6277' then x.[data] end) d6277, --  当前小时8
    max(case x.[address] when 'D6278' then x.[data] end) d6278, --  当前小时9
    max(case x.[address] when 'D6279' then x.[data] end) d6279, --  当前小时10
    max(case x.[address] when 'D6280' then x.[data] end) d6280, --  当前小时11
    max(case x.[address] when 'D6281' then x.[data] end) d6281, --  当前小时12
    max(case x.[address] when 'D6282' then x.[data] end) d6282, --  当前小时产能1
    max(case x.[address] when 'D6283' then x.[data] end) d6283, --  当前小时产能2
    max(case x.[address] when 'D6284' then x.[data] end) d6284, --  当前小时产能3
    max(case x.[address] when 'D6285' then x.[data] end) d6285, --  当前小时产能4
    max(case x.[address] when 'D6286' then x.[data] end) d6286, --  当前小时产能5
    max(case x.[address] when 'D6287' then x.[data] end) d6287, --  当前小时产能6
    max(case x.[address] when 'D6288' then x.[data] end) d6288, --  当前小时产能7
    max(case x.[address] when 'D6289' then x.[data] end) d6289, --  当前小时产能8
    max(case x.[address] when 'D6290' then x.[data] end) d6290, --  当前小时产能9
    max(case x.[address] when 'D6291' then x.[data] end) d6291, --  当前小时产能10
    max(case x.[address] when 'D6292' then x.[data] end) d6292, --  当前小时产能11
    max(case x.[address] when 'D6293' then x.[data] end) d6293, --  当前小时产能12
    max(case x.[address] when 'D6062' then x.[data] end) d6062, --  A侧上料等待时间
    max(case x.[address] when 'D6064' then x.[data] end) d6064, --  A侧下料等待时间
    max(case x.[address] when 'D6066' then x.[data] end) d6066, --  A侧故障时间
    max(case x.[address] when 'D6068' then x.[data] end) d6068, --  A侧正常运行时间
    max(case x.[address] when 'D6070' then x.[data] end) d6070, --  A侧停产时间
    max(case x.[address] when 'D6162' then x.[data] end) d6162, --  B侧上料等待时间
    max(case x.[address] when 'D6164' then x.[data] end) d6164, --  B侧下料等待时间
    max(case x.[address] when 'D6166' then x.[data] end) d6166, --  B侧故障时间
    max(case x.[address] when 'D6168' then x.[data] end) d6168, --  B侧正常运行时间
    max(case x.[address] when 'D6170' then x.[data] end) d6170  --  B侧停产时间
from (
    select y.* from (
        select equipmentcode, max(readtime) as readtime
        from scada2_commonhistorydata
        where readtime >= '" + r1 + "' and readtime < '" + r2 + @"'
        group by equipmentcode
    ) x
    left join scada2_commonhistorydata y on x.equipmentcode = y.equipmentcode and x.readtime = y.readtime
) x
group by equipmentcode, readtime, [timestamp]
";
            OeeWeldingMachine[] rows;
            using (var result = huliscada.Query(query))
            {
                // A failed query is logged with the shift start and null is returned, which makes
                // Fetch stop.
                if (!result.Success) { Logger.Write(this, "ReadHistory", shift.BeginDT.Lucid(true, true, true, true), result.Message); return null; }
                rows = result.Fill<OeeWeldingMachine>();
            }
            var count = rows.Length;
            var list = new List<OeeWeldingMachine>(32);
            var equipments = new List<string>(512);
            var dateBegin = shift.BeginDT;
            var dateEnd = shift.EndDT;
            // Drops rows whose parsed stamp falls outside the shift or that have no device code.
            // Only the first remaining row per device is kept, so each device maps to exactly one
            // snapshot.
            for (var i = 0; i < count; i++)
            {
                var row = rows[i];
                var when = ParseStamp(row.ReadtimeStamp);
                if (when < dateBegin || when >= dateEnd) continue;
                var equipmentCode = row.EquipmentCode;
                if (equipmentCode.IsEmpty()) continue;
                if (equipments.Contains(equipmentCode)) continue;
                list.Add(row);
                equipments.Add(equipmentCode);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Reads a number laid out as a four-digit year, then two digits each for month, day, hour,
        /// minute and second, then three digits of milliseconds. Each division takes the leading
        /// field and each subtraction leaves the rest. For example, dividing by 10^13 yields the
        /// year and leaves thirteen digits. Out-of-range fields make the DateTime constructor throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        static DateTime ParseStamp(long value)
        {
            var dt = value;
            var year = dt / 10000000000000L; dt -= year * 10000000000000L;
            var month = dt / 100000000000L; dt -= month * 100000000000L;
            var day = dt / 1000000000L; dt -= day * 1000000000L;
            var hour = dt / 10000000L; dt -= hour * 10000000L;
            var minute = dt / 100000L; dt -= minute * 100000L;
            var second = dt / 1000L; dt -= second * 1000L;
            return new DateTime((int)year, (int)month, (int)day, (int)hour, (int)minute, (int)second, (int)dt);
        }

        /// <summary>
        /// Counts how many Status samples each device recorded for each status value within the
        /// shift's half-open time range. The result maps a device code to a map from status text to
        /// sample count.
        /// </summary>
        Dictionary<string, Dictionary<string, long>> QueryStatus(IDbClient huliscada, OeeShift shift)
        {
            var r1 = shift.BeginDT.Lucid(true, true, true, false);
            var r2 = shift.EndDT.Lucid(true, true, true, false);
            var query = @"
select equipmentcode, data, count(*) as count
from scada2_commonhistorydata
where address = 'Status' and readtime >= '" + r1 + "' and readtime < '" + r2 + @"'
group by equipmentcode, data
";
            var status = new Dictionary<string, Dictionary<string, long>>();
            using (var result = huliscada.Query(query))
            {
                for (var i = 0; i < result.Rows; i++)
                {
                    var equipmentCode = result.Text(i, 0);
                    var data = result.Text(i, 1);
                    var count = result.Int64(i, 2);
                    // Rows with an empty device code or status value are skipped. A repeated
                    // device and value pair adds to the existing count instead of replacing it.
                    if (!equipmentCode.IsEmpty() && !data.IsEmpty())
                    {
                        if (!status.ContainsKey(equipmentCode)) status.Add(equipmentCode, new Dictionary<string, long>());
                        if (!status[equipmentCode].ContainsKey(data)) status[equipmentCode].Add(data, 0);
                        status[equipmentCode][data] += count;
                    }
                }
            }
            return status;
        }

        /// <summary>
        ///     读取设备列表。
        /// </summary>
        GalvevexSCADA.Zenvavia.FMM_Equipment[] Devices(IDbClient huliscada)
        {
            // The table name comes from the equipment type's mapping. Every equipment row is read
            // unfiltered, and its Code and Name feed Fetch.
            var table = Extensions.Table(typeof(GalvevexSCADA.Zenvavia.FMM_Equipment));
            var query = "select * from " + table;
            return huliscada.Query<GalvevexSCADA.Zenvavia.FMM_Equipment>(query);
        }
    }
}
