/*
 * Copies hourly framing-machine readings from the EAP table DataFraming into the FramingRD report
 * table, one row per equipment code and hour. The constructor loops the parameterless Sync until
 * it returns false, and each hourly pass runs Fetch, Load, PreLoad, Merge, Save and Clear in that
 * order. Load inserts placeholder rows that Merge fills from the newest source row, and Clear then
 * deletes any row whose Id is still 0. Both database clients live in fields set by the constructor
 * and are shared by every method, so nothing here works after the constructor's using block
 * disposes them.
 */
using Apewer;
using Apewer.Source;
using One;
using One.MesReport;
using One.MesReport.Device;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace One.MesReport.Cron.Device
{
    [Cron(60)]
    public class 润达装框机
    {

        /// <summary>
        /// Caches PropertyInfo lookups by property name for Read; being static, it is shared by all
        /// instances, and a name with no matching property is cached as null.
        /// </summary>
        static Dictionary<string, PropertyInfo> ReadPis = new Dictionary<string, PropertyInfo>();

        /// <summary>
        /// Assigned only inside the constructor's using block and null if the constructor returns
        /// early; every other method depends on these two fields.
        /// </summary>
        IDbClient ReportDB;
        IDbClient EapDB;

        string SrcTable = TableAttribute.Parse<FramingRDData>().Name;
        /// <summary>
        /// DstTable is the report table named in all the hand-written SQL below.
        /// </summary>
        string DstTable = TableAttribute.Parse<FramingRD>().Name;


        public 润达装框机()
        {
            // Only the "bravotec" profile with an EAP source and a DataFraming table syncs;
            // otherwise the constructor returns with both clients left null.
            if (OneProgram.ProfileName != "bravotec") return;
            if (!OneSources.ContainsEAP) return;
            using (var report = OneSources.MesReport())
            using (var eap = OneSources.EAP())
            {
                // Returning here, before the fields are assigned, leaves both clients null when
                // the source table is absent.
                if (!eap.TableNames().Contains("DataFraming")) return;
                ReportDB = report;
                EapDB = eap;

                // 立即执行同步操作。
                while (Sync()) ;
            }
        }


        /// <summary>
        /// Syncs the hour from GetHour, then walks forward one hour at a time for up to 24 hours,
        /// stopping at the first hour with no source rows. It returns true only when all 24
        /// following hours had data, which makes the constructor call it again. Example: a start at
        /// 09:00 with data only up to 10:00 gives hcount 1 and returns false. If no later hour had
        /// data, the hour before the start is synced once more before stopping.
        /// </summary>
        bool Sync()
        {
            DateTime hrule = GetHour();
            int count = Sync(hrule);
            if (count < 1) return false;
            Logger.Write(this, $"已同步当前小时的 {count} 行记录。", hrule.Lucid(true, true));

            // 从读取的小时开始。
            DateTime hnow = hrule;
            int hcount = 0;
            // Runs for i = 0 through 23, so hcount can reach 24, and hcount > 23 means every
            // following hour had rows.
            for (int i = 0; i <= 23; i++)  // 从下一个小时开始按顺序读取数据：
            {
                hnow = hnow.AddHours(1);
                int sync = Sync(hnow);
                if (sync < 1) break;
                hcount++;
                Logger.Write(this, $"已同步后一小时的 {sync} 行记录。", hnow.Lucid(true, true));
            }

            // 连续同步了 24 个小时，继续下一轮。
            if (hcount > 23) return true;

            // 读取当前小时但无下一个小时的记录，则直接退出。
            if (hcount > 0) return false;

            // 无后一小时的记录，则继续同步前一小时的记录。
            var plast = hrule.AddHours(-1);
            int lcount = Sync(plast);
            if (lcount > 0) Logger.Write(this, $"已同步前一小时的 {lcount} 行记录。", plast.Lucid(true, true));

            // 无下一小时的数据时停止。
            return false;
        }

        /// <summary>立即同步一小时的数据。</summary>
        /// <param name="begin">开始时间。要求必须包含小时。</param>
        int Sync(DateTime begin)
        {
            // A stop request ends the pass with 0, which both callers treat the same as an hour
            // without data.
            if (Program.CronBreaking) return 0;

            FramingRDData[] srcs = Fetch(begin);
            srcs = srcs.FindAll(x => x != null);
            List<FramingRDData> list = new List<FramingRDData>();

            if (srcs.IsEmpty()) return 0;
            if (Program.CronBreaking) return 0;
            // Load creates any missing report rows for this hour; PreLoad reads the previous
            // hour's rows without creating any.
            FramingRD[] dsts = Load(begin, srcs.Select(x => x.EquipmentCode).ToArray());
            FramingRD[] predsts = PreLoad(begin, srcs.Select(x => x.EquipmentCode).ToArray());
            Merge(srcs, list.ToArray(), dsts, predsts, begin);
            // Only the rows of the current hour are saved here; Merge writes matching
            // previous-hour rows with its own Update calls.
            int count = Save(dsts);
            Clear(begin);
            return count;
        }


        /// <summary>读取待处理数据的小时。</summary>
        DateTime GetHour()
        {
            // Merge copies each source Id into its report row, so the largest report Id marks the
            // last synced DataFraming row; a value of 0 or less means nothing has been synced yet
            // and the earliest source time is used instead.
            var last = ReportDB.Cell("select max(Id) from " + DstTable).Int64();
            if (last > 0)
            {
                using (var first = EapDB.Query($"select min(CreateTime) from DataFraming where Id >'{last}'"))
                {
                    if (!first.Success) throw new SqlException(first);
                    var time = first.DateTime(0, 0);
                    // When no source row is newer than the last synced Id, this throws, and the
                    // loop in the constructor does not catch it.
                    if (!time) throw new Exception("表 eap_app.DataFraming 中无数据。");
                    var begin = time.Value;
                    // Truncates to the hour: 14:37:12 becomes 14:00:00.
                    return (begin = new DateTime(begin.Year, begin.Month, begin.Day, begin.Hour, 0, 0)); // 第一行数据的小时。
                }
            }
            else
            {
                using (var first = EapDB.Query("select min(CreateTime) from DataFraming"))
                {
                    if (!first.Success) throw new SqlException(first);
                    var time = first.DateTime(0, 0);
                    if (!time) throw new Exception("表 eap_app.DataFraming 中无数据。");
                    var begin = time.Value;
                    return (begin = new DateTime(begin.Year, begin.Month, begin.Day, begin.Hour, 0, 0)); // 第一行数据的小时。
                }
            }

        }

        /// <summary>从装配车间的设备数据表获取小时内的数据。</summary>
        FramingRDData[] Fetch(DateTime beginHour)
        {
            // The window is [begin, begin + 1 h); for each equipment code the subquery keeps only
            // the row with the latest CreateTime, which is then joined with the device caption and
            // the state description.
            var begin = beginHour.Lucid(true, true, true, true);
            var after = beginHour.AddHours(1).Lucid(true, true, true, true);
            List<FramingRDData> datas = new List<FramingRDData>();

            string sql = $@"
select c.Caption as EquipmentName, d.StateCode as StatusCode, d.MesCodeDesp as StatusName, b.*
from (
	select EquipmentCode, max(CreateTime) as ReadTime
	from DataFraming
	where CreateTime >= '{begin}' and CreateTime < '{after}'
	group by EquipmentCode
) a
left join DataFraming b on a.EquipmentCode = b.EquipmentCode and a.ReadTime = b.CreateTime
left join Device c on c.Code = a.EquipmentCode
left join DeviceStateDetail d on b.MachineState = d.StateCode
";
            using (var query = EapDB.Query(sql, null))
            {
                if (!query.Success) throw new SqlException(query);
                if (query.Rows > 0)
                {
                    foreach (var record in query.Fill<FramingRDData>())
                        datas.Add(record);
                }
            }
            return datas.ToArray();
        }

        FramingRD[] Load(DateTime begin, string[] codes)
        {
            if (codes.IsEmpty()) return new FramingRD[0];
            // Report rows are keyed by the separate _year, _month, _day and _hour columns together
            // with Code.
            string range = $"_year = {begin.Year} and _month = {begin.Month} and _day = {begin.Day} and _hour = {begin.Hour}";
            string sql = $"select * from {DstTable} where {range}";
            List<FramingRD> existed = new List<FramingRD>();
            using (var query = ReportDB.Query(sql))
            {
                if (!query.Success) throw new SqlException(query);
                // Two report rows with the same Code in one hour make ToDictionary throw.
                var exists = query.Fill<FramingRD>().ToDictionary(x => x.Code);
                for (int i = 0; i < codes.Length; i++)
                {
                    var code = codes[i];
                    if (exists.TryGetValue(code, out FramingRD record))
                    {
                        existed.Add(exists[code]);
                    }
                    else
                    {
                        // Placeholder row: its Id is not set here, because Merge later copies the
                        // source Id into it, and Clear removes rows whose Id is still 0.
                        record = new FramingRD();
                        record.Code = codes[i];
                        record.Year = begin.Year;
                        record.Month = begin.Month;
                        record.Day = begin.Day;
                        record.Hour = begin.Hour;
                        record.Read = DateTime.Now.Stamp();
                        record.ReadLucid = DateTime.Now.Lucid(true, true, true, true);
                        record.ReadDT = DateTime.Now;
                        record.CreateTime = DateTime.Now;
                        record.UpdateTime = DateTime.Now;

                        // Inserted immediately so that the Update calls in Save find an existing
                        // row.
                        var e = ReportDB.Insert(record);
                        if (e.NotEmpty()) throw new SqlException(e);
                        existed.Add(record);
                    }
                }
            }
            return existed.ToArray();
        }

        /// <summary>
        /// Returns every report row of the previous hour regardless of code; the codes only
        /// short-circuit the empty case.
        /// </summary>
        FramingRD[] PreLoad(DateTime begin, string[] codes)
        {
            if (codes.IsEmpty()) return new FramingRD[0];
            List<FramingRD> existed = new List<FramingRD>();
            // At 00:00 this crosses the date: 00:00 on the 2nd gives hour 23 of the 1st.
            var time = begin.AddHours(-1);
            string range = $"_year = {time.Year} and _month = {time.Month} and _day = {time.Day} and _hour = {time.Hour}";
            string sql = $"select * from {DstTable} where {range}";
            using (var query = ReportDB.Query(sql))
            {
                if (!query.Success) throw new SqlException(query);
                var exists = query.Fill<FramingRD>();
                if (exists.Length != 0)
                {
                    foreach (var item in exists)
                    {
                        existed.Add(item);
                    }
                }
            }
            return existed.ToArray();
        }

        /// <summary>
        /// For each report row whose code has a source row, Merge sets that hour's counters from
        /// the source properties named "H" plus the hour (H14 and H14NG at 14:00) and copies the
        /// remaining fields. pr starts as a new object and is replaced by the previous-hour row
        /// from Find, which is null when no row matches.
        /// </summary>
        void Merge(FramingRDData[] srcs, FramingRDData[] presrcs, FramingRD[] dsts, FramingRD[] predsts, DateTime begin)
        {
            var d = srcs.ToDictionary(x => x.EquipmentCode);

            foreach (var item in dsts.ToDictionary(x => x.Code))
            {
                string code = item.Key;
                FramingRD pr = new FramingRD();
                if (predsts.Length != 0)
                {
                    pr = predsts.Find(x => x.Code == code);
                }
                FramingRD record = item.Value;
                if (d.TryGetValue(code, out FramingRDData src))
                {
                    for (int i = 0; i < 24; i++)
                    {
                        var h = "H" + i;
                        var hNG = "H" + i + "NG";
                        // Loaded rows always carry begin's hour, so only the iteration with i
                        // equal to begin.Hour writes the counters.
                        if (record.Year == begin.Year && record.Month == begin.Month && record.Day == begin.Day && record.Hour == begin.Hour && record.Hour == i)
                        {
                            record.OkQty = Read(src, h).Int64();
                            record.NgQty = Read(src, hNG).Int64();
                        }

                        //因为是7点开始到第二天6点结束，所以要增加上一天的小时数据
                        if (pr != null)
                        {

                            var date = begin.AddHours(-1);
                            // date is the previous hour. Example: begin 15:00 gives date 14:00,
                            // and on iteration 14 the previous-hour row receives H14 and H14NG
                            // from the 15:00 reading and is updated at once.
                            if (date.Hour != Convert.ToInt32(23) && date.Hour != Convert.ToInt32(7))
                            {
                                if (pr.Year == date.Year && pr.Month == date.Month && pr.Day == begin.Day && pr.Hour == date.Hour && pr.Hour == i)
                                {
                                    pr.OkQty = Read(src, h).Int64();
                                    pr.NgQty = Read(src, hNG).Int64();
                                    var ee = ReportDB.Update(pr);
                                    if (ee.IsEmpty()) Logger.Write(this, $"已更新前1小时的记录。", begin.Lucid(true, true));
                                }

                            }
                            else
                            {
                                // When the previous hour is 23 or 7, pr takes the H23 counters on
                                // every iteration, and this branch makes no database call.
                                pr.OkQty = Read(src, "H" + 23).Int64();
                                pr.NgQty = Read(src, "H" + 23 + "NG").Int64();
                            }
                        }

                    }
                    record.Name = src.EquipmentName;
                    record.MachineState = src.MachineState;
                    record.MachineStateDesc = src.StatusName;
                    record.Read = src.CreateTime.Stamp();
                    record.ReadLucid = src.CreateTime.Lucid(true, true, true, true);
                    record.ReadDT = src.CreateTime;
                    // Copying the source Id is what GetHour later reads as the sync position and
                    // what keeps Clear from deleting the row.
                    record.Id = src.Id;
                    record.Oee = src.Oee;
                    record.Av = src.Av;
                    record.LF = src.LF;
                    record.Me = src.Me;
                    record.Se = src.Se;
                    record.PerformanceEfficiency = src.PerformanceEfficiency;
                    record.MachineState = src.MachineState;
                    record.StandardOutput = src.StandardOutput;
                    record.CycleTime = src.CycleTime;
                    record.OkRate = src.OkRate;
                    record.DayShiftOkQty = src.DayShiftOkQty;
                    record.NightShiftOkQty = src.NightShiftOkQty;
                    record.DayShiftNgQty = src.DayShiftNgQty;
                    record.NightShiftNgQty = src.NightShiftNgQty;
                    record.DeviceId = src.DeviceId;
                    record.EquipmentCode = src.EquipmentCode;
                    record.CreateTime = src.CreateTime;
                    record.CreateUserId = src.CreateUserId;
                    record.UpdateUserId = src.UpdateUserId;
                    record.Remark = src.Remark;
                }

            }


        }

        /// <summary>
        /// Looks up a property of FramingRDData by name through the static cache; a name that does
        /// not exist caches null, and the GetValue call then throws.
        /// </summary>
        object Read(FramingRDData record, string property)
        {
            if (!ReadPis.TryGetValue(property, out PropertyInfo pi))
            {
                pi = typeof(FramingRDData).GetProperty(property);
                ReadPis.Add(property, pi);
            }
            return pi.GetValue(record, null);
        }



        /// <summary>
        /// Updates each row in order and throws on the first error; on a stop request it returns
        /// the number of rows saved so far.
        /// </summary>
        int Save(FramingRD[] records)
        {
            if (records.IsEmpty()) return 0;
            int length = records.Length;
            int count = 0;
            for (int i = 0; i < length; i++)
            {
                if (Program.CronBreaking) return count++;
                var record = records[i];
                var e = ReportDB.Update(record, null, true);
                if (e.NotEmpty()) throw new SqlException(e);
                count++;
            }
            return count;
        }

        /// <summary>
        /// Deletes the hour's rows whose Id is still 0, which are the placeholders from Load that
        /// Merge gave no source Id.
        /// </summary>
        void Clear(DateTime begin)
        {
            int year = begin.Year;
            int month = begin.Month;
            int day = begin.Day;
            int hour = begin.Hour;
            string sql = $"delete {DstTable} where _year = {year} and _month = {month} and _day = {day} and _hour = {hour} and Id = 0";
            var exec = ReportDB.Execute(sql, null);
            if (!exec.Success) throw new SqlException(exec);
            Logger.Write(this, "清除无效数据。", begin.Lucid(true, true));
        }

    }
}
