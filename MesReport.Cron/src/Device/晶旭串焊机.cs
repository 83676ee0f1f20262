/*
 * Rolls EAP welder readings up into one destination row per equipment code and hour. The
 * constructor is gated on the profile name, an EAP source and a LineWelder table. It opens the
 * report and EAP connections into fields and calls Sync() until it returns false. Sync() picks a
 * start hour from GetHour, then runs Sync(DateTime) on that hour and on following ones. Each
 * hourly pass goes Fetch, optional PreFetch, Load, PreLoad, Merge, Save and Clear. Merge copies
 * the source Id into each destination row, and GetHour uses the destination's highest Id to find
 * where the next run starts.
 */
using Apewer;
using Apewer.Source;
using One.MesReport.Device;
using One.MesLevel2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace One.MesReport.Cron.Device
{
    /// <summary>
    /// Every method is private and called from the constructor, so constructing an instance is what
    /// runs the sync.
    /// </summary>
    public class 晶旭串焊机
    {
        /// <summary>
        /// Assigned inside the constructor's using block and disposed when it ends; every method
        /// below depends on them.
        /// </summary>
        private IDbClient ReportDB;
        private IDbClient EapDB;
        /// <summary>源表名。</summary>
        private string SrcTable = TableAttribute.Parse<One.MesReport.Device.LineWelderRDData>(true).Name;
        /// <summary>产量数据表名。</summary>
        private string DstTable = TableAttribute.Parse<One.MesReport.Device.LineWelderRD>(true).Name;
        /// <summary>源表属性缓存。</summary>
        private static Dictionary<string, PropertyInfo> ReadPis = new Dictionary<string, PropertyInfo>();

        public 晶旭串焊机()
        {
            // The job runs only when the profile name contains "alralor" and an EAP source is
            // configured. Otherwise the constructor returns and does nothing.
            if (!OneProgram.ProfileName.Contains("alralor")) return;
            if (!OneSources.ContainsEAP) return;
            using (var report = OneSources.MesReport())
            using (var eap = OneSources.EAP())
            {
                // The cast requires the EAP client to be a SqlClient, otherwise
                // InvalidCastException is thrown. Without a LineWelder table the constructor
                // returns before the fields are set.
                if (((SqlClient)eap).TableNames().IndexOf("LineWelder") < 0)
                    return;

                ReportDB = report;
                EapDB = eap;

                /* 同步输出。 */
                while (Sync()) { }
            }
        }

        /// <summary> 主方法。 </summary>
        private bool Sync()
        {
            /* 取对应产量统计的小时。 */
            DateTime beginHour = GetHour();
            /* 第一次运行同步。 */
            int sync = Sync(beginHour);
            // No rows in the start hour ends the outer loop at once.
            if (sync < 1)
                return false;
            Logger.Write(this, string.Format("已同步当前小时的 {0} 行记录。", sync), beginHour.Lucid(true, true));
            /* 后续循环同步。 */
            DateTime next = beginHour;
            // Counts follow-on hours that produced rows; the loop stops at the first empty hour or
            // after 24 of them.
            int hour = 0;
            while (true)
            {
                if (hour > 23)
                    break;
                next = next.AddHours(1);
                int count = Sync(next);
                if (count < 1)
                    break;
                /* 移至后一小时。 */
                hour++;
                Logger.Write(this, string.Format("已同步后一小时的 {0} 行记录。", count), next.Lucid(true, true));
            }
            // True only after 24 consecutive follow-on hours with data, so the constructor calls
            // Sync() again and GetHour restarts from the new destination maximum Id. Example:
            // start 09:00, rows at 10:00 and 11:00 but none at 12:00 gives hour 2 and returns
            // false.
            if (hour > 23) return true;
            if (hour > 0) return false;
            /* 对首次进行整点更新。 */
            var prev = beginHour.AddHours(-1);
            // Reached only when the start hour alone had data; the hour before it is synced again
            // from whatever its source rows now hold.
            int prevCount = Sync(prev);
            if (prevCount > 0)
            {
                Logger.Write(this, string.Format("已同步前一小时的 {0} 行记录。", prevCount), prev.Lucid(true, true));
            }
            return false;
        }

        /// <summary> 从数据表读取数据并更新至对应小时。 </summary>
        private int Sync(DateTime begin)
        {
            // Returns the number of destination rows saved for this hour, or 0 when a break is
            // requested or the hour has no source rows.
            if (Program.CronBreaking)
                return 0;

            /* 数据源。 */
            One.MesReport.Device.LineWelderRDData[] srcs = Fetch(begin);
            // Null entries are dropped before EquipmentCode is read from them below.
            srcs = srcs.FindAll(x => x != null);
            /* 前一小时数据 */
            DateTime preBegin = begin.AddHours(-1);
            List<One.MesReport.Device.LineWelderRDData> presrcs = new List<One.MesReport.Device.LineWelderRDData>();
            // Stays empty unless a W1L1 code is present; Merge then uses W1L1 readings as they
            // are.
            presrcs = presrcs.FindAll(x => x != null);
            if (srcs.IsEmpty())
                return 0;
            if (Program.CronBreaking)
                return 0;
            // W1L1 equipment reports cumulative counts, so its hourly output needs the last
            // non-zero reading from an earlier hour. The search steps back up to 25 hours and
            // stops once every W1L1 code has one.
            if (srcs.Find(x => x.EquipmentCode.Contains("W1L1")) != null)
            {
                int i = 0;
                presrcs = PreFetch(preBegin);
                while (srcs.Any(s => s.EquipmentCode.Contains("W1L1") && !presrcs.Exists(p => p.EquipmentCode == s.EquipmentCode)) && i <= 23)
                {
                    preBegin = preBegin.AddHours(-1);
                    // Only codes not yet found are added, so each code keeps its reading from the
                    // nearest earlier hour.
                    presrcs.AddRange(PreFetch(preBegin).FindAll(p => !presrcs.Exists(q => q.EquipmentCode == p.EquipmentCode)));
                    i++;
                }
            }
            // Load also inserts a destination row for any code this hour does not have yet, so
            // every source code has a row to merge into.
            LineWelderRD[] dstTable = Load(begin, srcs.Select(x => x.EquipmentCode).ToArray());
            /* 获取目标库内前一小时的数据 */
            LineWelderRD[] presrcsTable = PreLoad(begin, srcs.Select(x => x.EquipmentCode).ToArray());
            /* 处理数据。 */
            Merge(srcs, presrcs.ToArray(), dstTable, presrcsTable, begin);
            /* 保存数据。 */
            int updated = Save(dstTable);
            // Runs after Save, so the source Ids set by Merge are already stored before rows with
            // Id 0 are deleted.
            Clear(begin);
            return updated;
        }

        /// <summary> 取串焊机此时更新的所有数据中最早的一个产量数据的小时数。 </summary>
        private DateTime GetHour()
        {
            // Because Merge writes the source Id into destination rows, this maximum is the newest
            // source Id already merged; a value not above 0 makes the search cover the whole
            // source table.
            long maxID = ReportDB.Cell("select max(Id) from " + this.DstTable).Int64();
            if (maxID > 0)
            {
                // Earliest CreateTime among source rows newer than that Id, cut to the hour below:
                // 14:37:05 becomes 14:00:00.
                using (var eapq = EapDB.Query($"select min(CreateTime) from {this.SrcTable} where Id >'{maxID}'"))
                {
                    if (!eapq.Success) throw new SqlException(eapq);
                    Class<DateTime> lastReadTime = eapq.DateTime(0, 0);
                    // A NULL minimum, meaning no newer rows, throws here, and the exception
                    // propagates out of the constructor.
                    if (!lastReadTime)
                    {
                        throw new Exception("表 eap_app.DataLineWelder 中无数据。");
                    }
                    else
                    {
                        DateTime d = lastReadTime.Value;
                        d = new DateTime(d.Year, d.Month, d.Day, d.Hour, 0, 0, 0);
                        return d;
                    }
                }
            }
            using (var eapq = EapDB.Query($"select min(CreateTime) from {this.SrcTable}"))
            {
                if (!eapq.Success) throw new SqlException(eapq);
                Class<DateTime> lastReadTime = eapq.DateTime(0, 0);
                if (!lastReadTime)
                {
                    throw new Exception("表 eap_app.DataLineWelder 中无数据。");
                }
                else
                {
                    DateTime d = lastReadTime.Value;
                    d = new DateTime(d.Year, d.Month, d.Day, d.Hour, 0, 0, 0);
                    return d;
                }
            }
        }

        /// <summary> 获取指定小时内新数据。 </summary>
        private LineWelderRDData[] Fetch(DateTime beginHour)
        {
            // begin and end bound the half-open window from the hour's start up to, but not
            // including, the next hour.
            string begin = beginHour.Lucid(true, true, true);
            string end = beginHour.AddHours(1).Lucid(true, true, true);
            List<LineWelderRDData> list = new List<LineWelderRDData>();
            // For each code, picks the row at its latest CreateTime in the window, adding the
            // device caption and state description through left joins. Codes missing from Device
            // or DeviceStateDetail still return, with null names.
            String sql1 = @"
select c.Caption as EquipmentName, d.StateCode as StatusCode, d.MesCodeDesp as StatusName, b.*
from (
	select EquipmentCode, max(CreateTime) as ReadTime
	from " + this.SrcTable + @"
	where CreateTime >= '" + begin + "' and CreateTime < '" + end + @"' 
	group by EquipmentCode
) a
left join " + this.SrcTable + @" b on a.EquipmentCode = b.EquipmentCode and a.ReadTime = b.CreateTime
left join Device c on c.Code = a.EquipmentCode
left join DeviceStateDetail d on b.MachineState = d.StateCode
";
            using (var eapq = EapDB.Query(sql1))
            {
                if (!eapq.Success)
                    throw new SqlException(eapq);
                if (eapq.Rows > 0)
                {
                    foreach (var srcDeviceData in eapq.Fill<LineWelderRDData>())
                    {
                        list.Add(srcDeviceData);
                    }
                }
            }
            // Rows from the second query have non-zero OkQty and replace the first query's row
            // for the same code, so each code appears once.
            String sql2 = @"
select c.Caption as EquipmentName, d.StateCode as StatusCode, d.MesCodeDesp as StatusName, b.*
from (
	select EquipmentCode, max(CreateTime) as ReadTime
	from " + this.SrcTable + @"
	where CreateTime >= '" + begin + "' and CreateTime < '" + end + @"' and  OkQty !=0
	group by EquipmentCode
) a
left join " + this.SrcTable + @" b on a.EquipmentCode = b.EquipmentCode and a.ReadTime = b.CreateTime
left join Device c on c.Code = a.EquipmentCode
left join DeviceStateDetail d on b.MachineState = d.StateCode
";
            using (var eapq = EapDB.Query(sql2))
            {
                if (!eapq.Success)
                    throw new SqlException(eapq);
                if (eapq.Rows > 0)
                {
                    foreach (var srcDeviceData in eapq.Fill<LineWelderRDData>())
                    {
                        list.RemoveAll(x => x != null && srcDeviceData != null && x.EquipmentCode == srcDeviceData.EquipmentCode);
                        list.Add(srcDeviceData);
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary> 获取前一小时内新数据。 </summary>
        private List<LineWelderRDData> PreFetch(DateTime beginHour)
        {
            // Uses the same window and joins as Fetch's second query: one row per code at its
            // latest CreateTime with non-zero OkQty. Codes that reported only zero are absent, so
            // Sync keeps stepping back for them.
            string begin = beginHour.Lucid(true, true, true);
            string end = beginHour.AddHours(1).Lucid(true, true, true);
            List<LineWelderRDData> list = new List<LineWelderRDData>();
            String sql2 = @"
select c.Caption as EquipmentName, d.StateCode as StatusCode, d.MesCodeDesp as StatusName, b.*
from (
	select EquipmentCode, max(CreateTime) as ReadTime
	from " + this.SrcTable + @"
	where CreateTime >= '" + begin + "' and CreateTime < '" + end + @"' and OkQty !=0
	group by EquipmentCode
) a
left join " + this.SrcTable + @" b on a.EquipmentCode = b.EquipmentCode and a.ReadTime = b.CreateTime
left join Device c on c.Code = a.EquipmentCode
left join DeviceStateDetail d on b.MachineState = d.StateCode
";
            using (var eapq = EapDB.Query(sql2))
            {
                if (!eapq.Success)
                    throw new SqlException(eapq);
                if (eapq.Rows > 0)
                {
                    foreach (var srcDeviceData in eapq.Fill<LineWelderRDData>())
                    {
                        list.Add(srcDeviceData);
                    }
                }
            }

            return list;
        }

        /// <summary> 批量读取目标数据，并自动将不存在的记录插入。 </summary>
        private LineWelderRD[] Load(DateTime begin, string[] codes)
        {
            // Empty input returns an empty array without querying or inserting.
            if (codes.IsEmpty())
                return new One.MesReport.Device.LineWelderRD[0];
            string sql = string.Format("select * from {0} where _year = {1} and _month = {2} and _day = {3} and _hour = {4}",
                DstTable, begin.Year, begin.Month, begin.Day, begin.Hour);
            List<One.MesReport.Device.LineWelderRD> list = new List<One.MesReport.Device.LineWelderRD>();
            using (var query = ReportDB.Query(sql)) 
            {
                if (!query.Success)
                    throw new SqlException(query);
                // ToDictionary requires Code to be unique among this hour's rows; a repeated code
                // throws ArgumentException.
                var records = query.Fill<One.MesReport.Device.LineWelderRD>().ToDictionary(x => x.Code);
                for (int i = 0; i < codes.Length; i++)
                {
                    string key = codes[i];
                    if (records.TryGetValue(key, out One.MesReport.Device.LineWelderRD value))
                    {
                        list.Add(records[key]);
                        continue;
                    } 
                    // New row carries only the code, the hour and the current time; Merge later
                    // fills the counts, metadata and Id.
                    var dstData = new One.MesReport.Device.LineWelderRD();
                    dstData.Code = codes[i];
                    dstData.Year = begin.Year;
                    dstData.Month = begin.Month;
                    dstData.Day = begin.Day;
                    dstData.Hour = begin.Hour;
                    dstData.Read = DateTime.Now.Stamp();
                    dstData.ReadLucid = DateTime.Now.Lucid(true, true, true);
                    dstData.ReadDT = DateTime.Now;
                    dstData.CreateTime = DateTime.Now;
                    dstData.UpdateTime = DateTime.Now;
                    var ne = ReportDB.Insert(dstData);
                    if (ne.NotEmpty())
                        throw new SqlException(ne);
                    list.Add(dstData);
                }
            }
            // The result follows the order of codes, one row per code.
            return list.ToArray();
        }

        private LineWelderRD[] PreLoad(DateTime begin, string[] codes)
        {
            if (codes.IsEmpty())
                return new One.MesReport.Device.LineWelderRD[0];
            List<One.MesReport.Device.LineWelderRD> list = new List<One.MesReport.Device.LineWelderRD>();
            // The previous hour is taken from begin, so at midnight this rolls back to hour 23 of
            // the day before.
            var preBegin = begin.AddHours(-1);
            string sql = string.Format("select * from {0} where _year = {1} and _month = {2} and _day = {3} and _hour = {4}",
                DstTable, preBegin.Year, preBegin.Month, preBegin.Day, preBegin.Hour);
            using (var query = ReportDB.Query(sql))
            {
                if (!query.Success)
                    throw new SqlException(query);
                var records = query.Fill<One.MesReport.Device.LineWelderRD>();
                if (records.Length != 0)
                {
                    foreach (var record in records)
                    {
                        list.Add(record);
                    }
                }
            }
            return list.ToArray();
        }

        private void Merge(LineWelderRDData[] srcs, LineWelderRDData[] presrcs, LineWelderRD[] dsts, LineWelderRD[] predsts, DateTime begin)
        {
            // ToDictionary requires unique EquipmentCode values in both srcs and presrcs.
            var sources = srcs.ToDictionary(x => x.EquipmentCode); // 当前小时
            var prepsources = presrcs.ToDictionary(x => x.EquipmentCode);// 前一小时
            foreach (KeyValuePair<string, One.MesReport.Device.LineWelderRD> kv in dsts.ToDictionary(x => x.Code))
            {
                string code = kv.Key;
                // Stays a new empty object when predsts is empty. Otherwise Find returns null when
                // the previous hour has no row for this code, and the previous-hour branch below
                // is skipped.
                One.MesReport.Device.LineWelderRD preTargetData = new One.MesReport.Device.LineWelderRD();
                if(predsts.Length != 0)
                {
                    preTargetData = predsts.Find(x => x.Code == code);
                }
                One.MesReport.Device.LineWelderRD targetData = kv.Value;
                LineWelderRDData srcData;
                /* 只更新存在同时的 */
                if (sources.TryGetValue(code, out srcData))
                {
                    if (presrcs.Length != 0 && code.IndexOf("W1L1") > -1)
                    {
                        if (prepsources.TryGetValue(code, out LineWelderRDData presrcData))
                        {
                            // W1L1 counts are cumulative, so the hour gets the difference.
                            // Example: current OkQty 1500 and earlier 1200 gives 300. A current
                            // 100 below an earlier 1200 is taken as is.
                            targetData.OkQty = srcData.OkQty >= presrcData.OkQty ? srcData.OkQty - presrcData.OkQty : srcData.OkQty;
                            targetData.NgQty = srcData.NgQty >= presrcData.NgQty ? srcData.NgQty - presrcData.NgQty : srcData.NgQty;
                        }
                        else
                        {
                            targetData.OkQty = srcData.OkQty;
                            targetData.NgQty = srcData.NgQty;
                        }
                    }
                    else if (code.IndexOf("W1L1") > -1)
                    {
                        targetData.OkQty = srcData.OkQty;
                        targetData.NgQty = srcData.NgQty;
                    }
                    // Other codes carry per-hour counts in properties H0 to H23 and H0NG to H23NG,
                    // read through reflection.
                    if (code.IndexOf("W1L1") < 0)
                    {
                        for (int i = 0; i < 24; i++)
                        {
                            string propOK = "H" + i.ToString();
                            string propNG = "H" + i.ToString() + "NG";
                            // Load stamped the row with begin, so this matches only when i equals
                            // begin.Hour. Example: begin at 14:00 takes H14 and H14NG.
                            if (targetData.Year == begin.Year && targetData.Month == begin.Month && targetData.Day == begin.Day && targetData.Hour == begin.Hour && targetData.Hour == i)
                            {
                                targetData.OkQty = srcData.GetType().GetProperty(propOK).GetValue(srcData, null).Int64();
                                targetData.NgQty = srcData.GetType().GetProperty(propNG).GetValue(srcData, null).Int64();
                            }
                            if (preTargetData != null)
                            {
                                var preDateTime = begin.AddHours(-1);
                                // When the previous hour is neither 23 nor 7, its row gets the H
                                // value for its own hour from the current reading and is updated
                                // at once; an empty Update result counts as success and is logged.
                                if (preDateTime.Hour != 23 && preDateTime.Hour != 7)
                                {
                                    if (preTargetData.Year == preDateTime.Year && preTargetData.Month == preDateTime.Month && preTargetData.Day == begin.Day && preTargetData.Hour == preDateTime.Hour && preTargetData.Hour == i)
                                    {
                                        preTargetData.OkQty = srcData.GetType().GetProperty(propOK).GetValue(srcData, null).Int64();
                                        preTargetData.NgQty = srcData.GetType().GetProperty(propNG).GetValue(srcData, null).Int64();
                                        if (ReportDB.Update(preTargetData).IsEmpty())
                                            Logger.Write(this, "已更新前1小时的记录。", begin.Lucid(true,true));
                                    }
                                }
                                else
                                {
                                    // When the previous hour is 23 or 7, the previous row's counts
                                    // come from H23 and H23NG instead.
                                    preTargetData.OkQty= srcData.GetType().GetProperty("H23").GetValue(srcData, null).Int64();
                                    preTargetData.NgQty = srcData.GetType().GetProperty("H23NG").GetValue(srcData, null).Int64();
                                }
                            }
                        }
                    }
                    
                    targetData.Name = srcData.EquipmentName;
                    targetData.MachineState = srcData.MachineState;
                    targetData.MachineStateDesc = srcData.StatusName;
                    targetData.Read = srcData.CreateTime.Stamp();
                    targetData.ReadLucid = srcData.CreateTime.Lucid(true, true, true);
                    targetData.ReadDT = srcData.CreateTime;
                    // This Id is what GetHour later reads as the destination maximum, and it keeps
                    // the row out of Clear's delete.
                    targetData.Id = srcData.Id;
                    /* 更新当前数据。 */
                    targetData.Oee = srcData.Oee;
                    targetData.Av = srcData.Av;
                    targetData.LF = srcData.LF;
                    targetData.Me = srcData.Me;
                    targetData.Se = srcData.Se;
                    targetData.PerformanceEfficiency = srcData.PerformanceEfficiency;
                    targetData.MachineState = srcData.MachineState;
                    targetData.StandardOutput = srcData.StandardOutput;
                    targetData.CycleTime = srcData.CycleTime;
                    targetData.OkRate = srcData.OkRate;
                    targetData.DayShiftOkQty = srcData.DayShiftOkQty;
                    targetData.NightShiftOkQty = srcData.NightShiftOkQty;
                    targetData.DayShiftNgQty = srcData.DayShiftNgQty;
                    targetData.NightShiftNgQty = srcData.NightShiftNgQty;
                    targetData.DeviceId = srcData.DeviceId;
                    targetData.EquipmentCode = srcData.EquipmentCode;
                    targetData.CreateTime = srcData.CreateTime;
                    targetData.CreateUserId = srcData.CreateUserId;
                    targetData.UpdateUserId = srcData.UpdateUserId;
                    targetData.Remark = srcData.Remark;
                }
            }
        }

        /// <summary>
        /// Looks up a property of LineWelderRDData by name, caching the PropertyInfo in ReadPis so
        /// reflection runs once per name.
        /// </summary>
        private Object Read(One.MesReport.Device.LineWelderRDData record, string property)
        {
            if (!ReadPis.TryGetValue(property, out PropertyInfo pi))
            {
                pi = typeof(One.MesReport.Device.LineWelderRDData).GetProperty(property);
                ReadPis.Add(property, pi);
            }
            return pi.GetValue(record, null);
        }

        private Int32 Save(One.MesReport.Device.LineWelderRD[] records)
        {
            // Updates records in order and returns how many were written. A requested break
            // returns the count so far, and an Update error throws SqlException with the earlier
            // rows already updated.
            if (records.IsEmpty()) return 0;
            int count = records.Length;
            int i = 0;
            for (int n = 0; n < count; n++)
            {
                if (Program.CronBreaking)
                    return i++;
                var record = records[n];
                var ne = ReportDB.Update(record);
                if (ne.NotEmpty()) throw new SqlException(ne);
                i++;
            }
            return i;
        }

        private void Clear(DateTime begin)
        {
            int year = begin.Year;
            int month = begin.Month;
            int day = begin.Day;
            int hour = begin.Hour;
            // Deletes this hour's rows whose Id is still 0, that is, rows that did not receive a
            // source Id.
            string clear = string.Format("delete {0} where _year = {1} and _month = {2} and _day = {3} and _hour = {4} and Id = 0",
                DstTable, year, month, day, hour);
            var exec = ReportDB.Execute(clear);
            if (!exec.Success) throw new SqlException(exec);
            Logger.Write(this, "清除无效数据。", begin.Lucid(true, true));
        }

    }
}
