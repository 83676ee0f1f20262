/*
 * Copies hourly per-equipment summaries from the EAP table DataOverlapWelder into the report table
 * mapped by OverlapWelderRD. The constructor opens both databases, stores them in the two shared
 * fields and calls Sync until it returns false. Sync picks a start hour with GetHour and then
 * walks hour by hour. For each hour, Fetch takes the latest source row per equipment, Load finds
 * or inserts one result row per code, PreLoad reads the previous hour's rows, Merge copies values
 * across, Save updates the rows, and Clear deletes rows left with Id 0. Both connections live only
 * inside the constructor's using blocks, so all syncing happens during construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Apewer;
using Apewer.Source;

using One;
using One.MesReport.Device;

namespace One.MesReport.Cron.Device
{
    /// <summary>
    /// 汇总小牛半自动叠机半自动叠片机数据。
    /// </summary>
    [Cron(60)]
    public class 润达小牛叠焊机
    {
        /// <summary>
        /// Caches PropertyInfo lookups by property name for Read, shared by every instance of the
        /// class.
        /// </summary>
        static Dictionary<string, PropertyInfo> ReadPis = new Dictionary<string, PropertyInfo>();

        /// <summary>
        /// ReportDB and EapDB are assigned only in the constructor, after the source table check;
        /// every query method reads them, so they stay null if the constructor returns early.
        /// </summary>
        IDbClient ReportDB;
        IDbClient EapDB;

        /// <summary>
        /// Table names come from the TableAttribute on each model type; DstTable is spliced into
        /// the report queries.
        /// </summary>
        string SrcTable = TableAttribute.Parse<OverlapWelderRDData>(true).Name;
        string DstTable = TableAttribute.Parse<OverlapWelderRD>(true).Name;

        public 润达小牛叠焊机()
        {
            // The job runs only under the "bravotec" profile and only when an EAP source is
            // configured; otherwise the constructor does nothing.
            if (OneProgram.ProfileName != "bravotec") return;
            if (!OneSources.ContainsEAP) return;
            // The connections are disposed when these blocks end, so the fields point at disposed
            // clients once construction finishes.
            using (var _ReportDB = OneSources.MesReport(true))
                using (var _EapDB = OneSources.EAP(true))
                    if (_EapDB.TableNames().IndexOf("DataOverlapWelder") >= 0)
                    {
                        // The fields must be set before the loop because every Sync step uses
                        // them; the loop repeats only while Sync reports that 24 following hours
                        // were all synced.
                        ReportDB = _ReportDB; EapDB = _EapDB;
                        while (Sync()) ;
                    }
        }

        /// <summary>
        /// Returns true only when the start hour and all 24 following hours each synced at least
        /// one row. Example: if 08:00 through 12:00 have rows and 13:00 has none, nexthours is 4
        /// and the method returns false, ending the constructor loop.
        /// </summary>
        bool Sync()
        {
            // 同步当前小时的数据。
            var currentBegin = GetHour();
            int currents = Sync(currentBegin);
            // If the start hour yields nothing (including a stop request), no other hour is tried.
            if (currents < 1) return false;
            Logger.Write(this, $"已同步当前小时的 {currents} 行记录。", currentBegin.Lucid(true, true, false, true));
            // 同步后续小时的数据。
            var nexthours = 0;
            var nextbegin = currentBegin;
            // Runs for at most 24 hours after the start hour and stops at the first hour with no
            // saved rows.
            for (int n = 0; n <= 23; n++)
            {
                nextbegin = nextbegin.AddHours(1);
                int nexts = Sync(nextbegin);
                if (nexts < 1) break;
                else
                {
                    nexthours = nexthours + 1;
                    Logger.Write(this, $"已同步后一小时的 {nexts} 行记录。", nextbegin.Lucid(true, true, false, true));
                }
            }
            // 后续小时已同步完成。
            if (nexthours > 23) return true;
            if (nexthours > 0) return false;
            // 后续小时没有数据，同步一下前一小时。
            var previousbegin = currentBegin.AddHours(-1);
            var previouses = Sync(previousbegin);
            if (previouses > 0) Logger.Write(this, $"已同步前一小时的 {previouses} 行记录。", previousbegin.Lucid(true, true, false, true));
            return false;
        }

        /// <summary>
        /// Returns the number of result rows updated for the hour, or 0 on a stop request or when
        /// there are no source rows. The order matters: Load inserts missing rows before Merge
        /// fills them, Save writes them, and Clear then deletes any row for the hour whose Id is
        /// still 0.
        /// </summary>
        int Sync(DateTime begin)
        {
            // A stop request returns 0, which the caller treats as an empty hour and stops walking
            // forward.
            if (Program.CronBreaking) return 0;

            // 从器件原始数据表中读取小时汇总。
            OverlapWelderRDData[] rawdatas = Fetch(begin);
            // Null entries are dropped before the equipment codes are taken from the rows.
            rawdatas = rawdatas.FindAll(x => x != null);
            List<OverlapWelderRDData> prerawdatas = new List<OverlapWelderRDData>();
            prerawdatas = prerawdatas.FindAll(x => x != null);
            if (rawdatas.IsEmpty()) return 0;
            if (Program.CronBreaking) return 0;


            // 到结果表中获取当前需要操作的记录。
            OverlapWelderRD[] dsts = Load(begin, rawdatas.Select(x => x.EquipmentCode).ToArray());
            OverlapWelderRD[] predsts = PreLoad(begin, rawdatas.Select(x => x.EquipmentCode).ToArray());

            // 将原始数据合并到结果对象中。
            Merge(rawdatas, prerawdatas.ToArray(), dsts, predsts, begin);

            // 保存结果对象，输出保存条数。
            int result = Save(dsts);

            // 清理无效数据。
            Clear(begin);
            return result;
        }

        /// <summary>
        /// Picks the hour to resume from. When the report table has a positive max(Id), it takes
        /// the earliest CreateTime among source rows with a larger Id. Otherwise it takes the
        /// earliest CreateTime in the whole source table. This works because Merge copies source
        /// Ids into result rows. Both branches throw when the query fails or finds no time.
        /// </summary>
        DateTime GetHour()
        {
            var lastId = ReportDB.Cell($"select max(Id) from {DstTable}", true).Int64();
            if (lastId > 0)
            {
                using (var query = EapDB.Query($"select min(CreateTime) from DataOverlapWelder where Id >'{lastId}'"))
                {
                    if (!query.Success) throw new SqlException(query);
                    var datetime = query.DateTime(0, 0);
                    if (!datetime) throw new Exception("表 eap_app.DataOverlapWelder 中无数据。");
                    var value = datetime.Value;
                    // Truncates to the hour, e.g. 14:37:05 becomes 14:00:00.
                    value = new DateTime(value.Year, value.Month, value.Day, value.Hour, 0, 0, 0);
                    return value;
                }
            }
            else
            {
                using (var query = EapDB.Query("select min(CreateTime) from DataOverlapWelder"))
                {
                    if (!query.Success) throw new SqlException(query);
                    var datetime = query.DateTime(0, 0);
                    if (!datetime) throw new Exception("表 eap_app.DataOverlapWelder 中无数据。");
                    var value = datetime.Value;
                    value = new DateTime(value.Year, value.Month, value.Day, value.Hour, 0, 0, 0);
                    return value;
                }
            }
        }

        /// <summary>
        /// Selects source rows in the half-open window [beginHour, beginHour + 1h). The inner query
        /// finds each code's latest CreateTime, and joining back on code and time yields that full
        /// row. The left joins add the device caption and state description, leaving them null when
        /// no match exists. Two rows with the same code and latest time both come back, and Merge's
        /// ToDictionary would then throw on the duplicate code.
        /// </summary>
        OverlapWelderRDData[] Fetch(DateTime beginHour)
        {
            string begin = beginHour.Lucid();
            string end = beginHour.AddHours(1).Lucid();
            List<OverlapWelderRDData> results = new List<OverlapWelderRDData>();
            string sql =
    $@"
select c.Caption as EquipmentName, d.StateCode as StatusCode, d.MesCodeDesp as StatusName, b.*
from (
	select EquipmentCode, max(CreateTime) as ReadTime
	from DataOverlapWelder
	where CreateTime >= '{begin}' and CreateTime < '{end}'
	group by EquipmentCode
) a
left join DataOverlapWelder b on a.EquipmentCode = b.EquipmentCode and a.ReadTime = b.CreateTime
left join Device c on c.Code = a.EquipmentCode
left join DeviceStateDetail d on b.MachineState = d.StateCode
";
            using (var query = EapDB.Query(sql))
            {
                if (!query.Success) throw new SqlException(query);
                if (query.Rows > 0)
                    foreach (var row in SourceUtility.Fill<OverlapWelderRDData>(query))
                        results.Add(row);
            }
            return results.ToArray();
        }

        /// <summary>
        /// Returns one result row per requested code, in the order of codes. Existing rows for the
        /// hour are keyed by Code, so duplicate codes in the table make ToDictionary throw. A
        /// missing code gets a new row stamped with the current time, inserted at once; a failed
        /// insert throws.
        /// </summary>
        OverlapWelderRD[] Load(DateTime begin, string[] codes)
        {
            if (codes.IsEmpty()) return new OverlapWelderRD[0];
            var where = $"select * from {DstTable} where _year = {begin.Year} and _month = {begin.Month} and _day = {begin.Day} and _hour = {begin.Hour}";
            List<OverlapWelderRD> results = new List<OverlapWelderRD>();
            using (var query = ReportDB.Query(where))
            {
                if (!query.Success) throw new SqlException(query);
                var dictionary = SourceUtility.Fill<OverlapWelderRD>(query).ToDictionary(x => x.Code);
                for (int i = 0; i < codes.Length; i++)
                {
                    var code = codes[i];
                    OverlapWelderRD row;
                    if (dictionary.TryGetValue(code, out row))
                    {
                        results.Add(dictionary[code]);
                    }
                    else
                    {
                        row = new OverlapWelderRD();
                        row.Code = codes[i];
                        row.Year = begin.Year;
                        row.Month = begin.Month;
                        row.Day = begin.Day;
                        row.Hour = begin.Hour;
                        row.Read = DateTime.Now.Stamp();
                        row.ReadLucid = DateTime.Now.Lucid();
                        row.ReadDT = DateTime.Now;
                        row.CreateTime = DateTime.Now;
                        row.UpdateTime = DateTime.Now;
                        var error = ReportDB.Insert(row);
                        if (error.NotEmpty()) throw new SqlException(error);
                        results.Add(row);
                    }
                }
            }
            return results.ToArray();
        }


        /// <summary>
        /// Returns every result row of the previous hour, whatever its code; codes only
        /// short-circuits the empty case. For begin at 00:00, AddHours(-1) gives 23:00 of the
        /// previous day.
        /// </summary>
        OverlapWelderRD[] PreLoad(DateTime begin, string[] codes)//pre小时的数据
        {
            if (codes.IsEmpty()) return new OverlapWelderRD[0];
            List<OverlapWelderRD> results = new List<OverlapWelderRD>();
            var preBegin = begin.AddHours(-1);
            var where = $"select * from {DstTable} where _year = {preBegin.Year} and _month = {preBegin.Month} and _day = {preBegin.Day} and _hour = {preBegin.Hour}";
            using (var query = ReportDB.Query(where))
            {
                if (!query.Success) throw new SqlException(query);
                var prerecords = SourceUtility.Fill<OverlapWelderRD>(query);//将数据从sql搞到结果集中。
                if (prerecords.Length != 0)
                {
                    foreach (var row in prerecords)
                    {
                        results.Add(row);
                    }
                }
            }
            return results.ToArray();
        }

        /// <summary>
        /// For each result row whose code matches a fetched source row, sets OkQty and NgQty from
        /// the source properties H{hour} and H{hour}NG. Example: begin 14:00 reads H14 and H14NG.
        /// It also adjusts the previous hour's row with the same code, then copies the remaining
        /// source fields onto the result row.
        /// </summary>
        void Merge(OverlapWelderRDData[] srcs, OverlapWelderRDData[] presrcs, OverlapWelderRD[] dsts, OverlapWelderRD[] predsts, DateTime begin)
        {
            //本小时计算
            var dictionary = srcs.ToDictionary(x => x.EquipmentCode);
            // 遍历结果对象，将原始数据合并到结果对象中。
            foreach (var item in dsts.ToDictionary(x => x.Code))
            {
                var code = item.Key;
                // Starts as an empty object; when PreLoad returned rows, Find replaces it and
                // yields null if no previous row has this code.
                OverlapWelderRD preitem = new OverlapWelderRD();
                if (predsts.Length != 0)
                    preitem = predsts.Find(x => x.Code == code);
                var result = item.Value;
                // 器件号是否在需要同步的原始数据范围内。
                OverlapWelderRDData equipment;
                if (dictionary.TryGetValue(code, out equipment))
                {
                    for (int i = 0; i < 24; i++)
                    {
                        var OKKey = ("H" + i).ToString();
                        var NGKey = ("H" + i).ToString() + "NG";

                        // Only the iteration whose index equals the row's hour writes the counts.
                        if (result.Year == begin.Year && result.Month == begin.Month && result.Day == begin.Day && result.Hour == begin.Hour && result.Hour == i)
                        {
                            result.OkQty = equipment.GetType().GetProperty(OKKey).GetValue(equipment).Int64(); 
                            result.NgQty = equipment.GetType().GetProperty(NGKey).GetValue(equipment).Int64();
                        }
                        if (preitem != null)
                        {
                            var preBegin = begin.AddHours(-1);
                            // For previous hours other than 23 and 7, the matching H{i} counts are
                            // written and updated in the database right away. For 23 and 7, the
                            // H23 counts are set on the object on each iteration without an Update
                            // here, and Save receives only the current hour's rows.
                            if (preBegin.Hour != 23 && preBegin.Hour != 7)
                            {
                                if (preitem.Year == preBegin.Year && preitem.Month == preBegin.Month && preitem.Day == begin.Day && preitem.Hour == preBegin.Hour && preitem.Hour == i)
                                {
                                    preitem.OkQty = equipment.GetType().GetProperty(OKKey).GetValue(equipment).Int64();
                                    preitem.NgQty = equipment.GetType().GetProperty(NGKey).GetValue(equipment).Int64();

                                    if (ReportDB.Update(preitem).IsEmpty()) Logger.Write(this, "已更新前1小时的记录。", begin.Lucid(true, true, false, true));
                                }
                            }
                            else
                            {
                                preitem.OkQty = equipment.GetType().GetProperty("H23").GetValue(equipment).Int64();
                                preitem.NgQty = equipment.GetType().GetProperty("H23NG").GetValue(equipment).Int64();
                            }
                        }

                     }
                    //本小时数据被填充
                    result.Name = equipment.EquipmentName;
                    result.MachineState = equipment.MachineState;
                    result.MachineStateDesc =equipment.StatusName;
                    result.Read = equipment.CreateTime.Stamp();
                    result.ReadLucid = equipment.CreateTime.Lucid();
                    result.ReadDT = equipment.CreateTime;
                    // The source Id is copied so GetHour can resume after the highest synced Id
                    // and Clear keeps this row.
                    result.Id = equipment.Id;
                    result.Oee = equipment.Oee;
                    result.Av = equipment.Av;
                    result.LF = equipment.LF;
                    result.Me = equipment.Me;
                    result.Se = equipment.Se;
                    result.PerformanceEfficiency = equipment.PerformanceEfficiency;
                    result.MachineState = equipment.MachineState;
                    result.StandardOutput = equipment.StandardOutput;
                    result.CycleTime = equipment.CycleTime;
                    result.OkRate = equipment.OkRate;
                    result.DayShiftOkQty = equipment.DayShiftOkQty;
                    result.NightShiftOkQty = equipment.NightShiftOkQty;
                    result.DayShiftNgQty = equipment.DayShiftNgQty;
                    result.NightShiftNgQty = equipment.NightShiftNgQty;
                    result.DeviceId = equipment.DeviceId;
                    result.EquipmentCode = equipment.EquipmentCode;
                    result.CreateTime = equipment.CreateTime;
                    result.CreateUserId = equipment.CreateUserId;
                    result.UpdateUserId = equipment.UpdateUserId;
                    result.Remark = equipment.Remark;
                }
            }
        }

        /// <summary>
        /// Cached reflection read of a property by name; a name with no matching property caches
        /// null.
        /// </summary>
        object Read(OverlapWelderRDData record, string property)
        {
            PropertyInfo pi;
            if (!ReadPis.TryGetValue(property, out pi))
            {
                pi = typeof(OverlapWelderRDData).GetProperty(property);
                ReadPis.Add(property, pi);
            }
            return pi.GetValue(record, null);
        }

        /// <summary>
        /// Updates each record in order and throws on the first error. On a stop request it returns
        /// the count updated so far, because the postfix increment yields the value before
        /// incrementing: after 3 updates it returns 3.
        /// </summary>
        int Save(OverlapWelderRD[] records)
        {
            if (records.IsEmpty()) return 0;
            var count = records.Length;
            var results = 0;
            for (int i = 0; i < count; i++)
            {
                if (Program.CronBreaking) return results++;
                var row = records[i];
                var error = ReportDB.Update(row);
                if (error.NotEmpty()) throw new SqlException(error);
                else results++;
            }
            return results;
        }

        // 清理无效数据。
        void Clear(DateTime begin)
        {
            var year = begin.Year;
            var month = begin.Month;
            var day = begin.Day;
            var hour = begin.Hour;
            // Deletes the hour's rows whose Id is still 0, meaning rows that Merge never filled
            // from a source row.
            var sql = $"delete {DstTable} where _year = {year} and _month = {month} and _day = {day} and _hour = {hour} and Id = 0";
            var result = ReportDB.Execute(sql);
            if (!result.Success) throw new SqlException(result);
            Logger.Write(this, "清除无效数据。", begin.Lucid(true, true, false, true));
        }

    }
}
