/*
 * Copies equipment readings from the OverWelder table in the real-time database into an hourly
 * report table, keeping one report row per equipment per hour. The constructor opens both
 * databases and calls Sync() until it returns false. Each call finds the first hour not yet
 * copied, copies it and 24 more hour slots, and asks for another pass only when rows were written.
 * For each hour, Sync(srcTable, dstTable, begin) takes each equipment's last nonzero reading and
 * gets or inserts its report row through Load. It then fills the row, derives Yield from the
 * nearest earlier hour that has data, and finishes with Save and then Clear.
 */
using Apewer;
using Apewer.Source;
using One;
using One.MesReport;
using One.MesReport.Device;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.ServiceProcess;

namespace One.MesReport.Cron.Device
{
    [Cron(60)]
    public class 奥特维叠焊机
    {

        /// <summary>
        /// Assigned in the constructor and disposed when its using block ends, so it is usable only
        /// while the Sync loop runs there.
        /// </summary>
        IDbClient ReportDB; //报表库
        /// <summary>
        /// Assigned and disposed together with ReportDB; all reads of source data go through this
        /// connection.
        /// </summary>
        IDbClient ScadaDB;  //实时库

        public 奥特维叠焊机()
        {
            // Without the EAP source no connection is opened and nothing is synchronised.
            if (!OneSources.ContainsEAP) return;
            using (var db = OneSources.MesReport())
            using (var dbs = OneSources.EAP())
            {
                ReportDB = db;
                ScadaDB = dbs;
                // Each Sync() pass resumes from the hour GetHour computes afresh, so the loop
                // keeps catching up until a pass writes no rows or CronBreaking is set.
                do { } while (Sync());
            }
        }

        private bool Sync()
        {
            if (Program.CronBreaking) return false;
            string srcTable = "OverWelder";
            string dstTable = Apewer.Source.TableAttribute.Parse<ATWDHJ>().Name;
            // 整点进程向库中存入报表。从实时库查询最早的一个小时，作为即将统计的小时。
            DateTime begin = GetHour(srcTable, dstTable);
            if (begin.Stamp() < 1) return false; // 找不到时间，取消同步。

            // 同步当前小时
            int sync = Sync(srcTable, dstTable, begin);
            Logger.Write(this, $"已同步当前小时的 {sync} 行记录。", begin.Lucid(true, true, false, true));

            // 同步随后的各个小时（共 24 次）
            DateTime append = begin;
            int hs = 0, synced = 0;
            // Runs exactly 24 times, and each iteration advances one or two hours, so a pass
            // reaches between 24 and 48 hours past begin.
            while (hs <= 23)
            {
                append = append.AddHours(1D);
                int synchs = Sync(srcTable, dstTable, append);
                Logger.Write(this, $"已同步后一小时的 {synchs} 行记录。", append.Lucid(true, true, false, true));
                // Only one extra hour is tried; if it is also empty, zero is added and the loop
                // still advances.
                if (synchs < 1) // 这个小时没有实时数据，就尝试下一个小时。
                {
                    append = append.AddHours(1D);
                    synchs = Sync(srcTable, dstTable, append);
                    Logger.Write(this, $"已同步后一小时的 {synchs} 行记录。", append.Lucid(true, true, false, true));
                }
                synced += synchs;
                hs++;
            }
            // hs is always 24 once the loop above ends: a pass that synced rows may leave more, so
            // Sync runs again; one that synced nothing ends the catch-up loop.
            if (hs > 23) return synced > 0; // 已同步随后的各个小时，立即循环。

            // 同步之前小时
            if (hs > 0) return false;
            DateTime prepend = begin.AddHours(-1D);
            int prependSync = Sync(srcTable, dstTable, prepend);
            if (prependSync > 0) Logger.Write(this, $"已同步前一小时的 {prependSync} 行记录。", prepend.Lucid(true, true, false, true));
            return false;
        }

        private int Sync(string srcTable, string dstTable, DateTime begin)
        {
            if (Program.CronBreaking) return 0;

            // The hour window is [begin, begin + 1h), written into the SQL text as Lucid strings.
            string dtLt = begin.Lucid();
            string dtMt = begin.AddHours(1D).Lucid();

            // Subquery a finds, per EquipmentCode, the latest CreateTime in the window among rows
            // with ProductionRate other than 0. Joining back to the table gives that full row,
            // plus the device caption and the state description.
            string sql = $@"
select c.Caption as EquipmentName,d.StateCodeDetailZH,b.*
from (
	select EquipmentCode, max(CreateTime) as ReadTime
	from {srcTable}
	where CreateTime >= '{dtLt}' and CreateTime < '{dtMt}' and ProductionRate !=0 
	group by EquipmentCode
) a
left join {srcTable} b on a.EquipmentCode = b.EquipmentCode and a.ReadTime = b.CreateTime
left join Device c on c.Code = a.EquipmentCode
left join DeviceStateDetail d on b.MachineState = d.StateCode
";

            ATWDHJ[] rs = null;
            using (var query = ScadaDB.Query(sql))
            {
                // 处理 Query 异常。
                if (!query.Success) throw new SqlException(query);

                // 处理空记录。
                int rows = query.Rows;
                if (rows < 1) return 0;

                // 读取设备编码。
                List<string> codes = new List<string>(rows);
                // Codes are trimmed, and empty or repeated codes are skipped, so Load receives
                // each equipment once and returns one row per code, which keeps ToDictionary from
                // meeting duplicate keys.
                for (int i = 0; i < rows; i++)
                {
                    string code = query.Text(i, "EquipmentCode").ToTrim();
                    if (code.NotEmpty() && !codes.Contains(code)) codes.Add(code);
                }

                // 装载待存入的报表行。
                rs = Load(dstTable, begin, codes.ToArray());

                // 将报表行放入字典。
                // 只保留在此次查询中的。只将次查询中的格式化存储到表。此次查询没有列出来的设备都不管了。
                Dictionary<string, ATWDHJ> reports = rs.ToDictionary(x => x.Code);

                // 写入报表行。
                int count = 0;
                // If two source rows share an equipment's latest CreateTime, both match the same
                // report row and the later one overwrites the earlier.
                for (int i = 0; i < rows; i++)
                {
                    string code = query.Text(i, "EquipmentCode").ToTrim();

                    if (code.IsEmpty()) continue;
                    Apewer.Class<DateTime> dt = query.DateTime(i, "CreateTime");
                    // A row without a CreateTime leaves its report row unfilled.
                    if ((object)dt == null) continue;
                    if (!reports.TryGetValue(code, out ATWDHJ report)) continue;
                    report.Name = query.Text(i, "EquipmentName").ToTrim();
                    report.ReadDT = dt.Value;
                    report.Read = dt.Value.Stamp();
                    report.ReadLucid = dt.Value.Lucid();
                    // The report row takes the source row's Id; GetHour reads max(Id) of the
                    // report table to know where the source data was last copied.
                    report.Id = query.Int64(i, "Id");
                    report.MachineState = query.Int32(i, "MachineState");
                    report.ProductionRate = query.Int32(i, "ProductionRate");
                    report.CycleTime = query.Int32(i, "CycleTime");
                    report.OkRate = query.Int32(i, "OkRate");
                    report.RunTime = query.Int32(i, "RunTime");
                    report.ManualTime = query.Int32(i, "ManualTime");
                    report.ErrorTime = query.Int32(i, "ErrorTime");
                    report.BlockMaterialTime = query.Int32(i, "BlockMaterialTime");
                    report.WaitMaterialTime = query.Int32(i, "WaitMaterialTime");
                    report.ChangeMaterialTime = query.Int32(i, "ChangeMaterialTime");
                    report.DeviceId = query.Int32(i, "DeviceId");
                    report.EquipmentCode = query.Text(i, "EquipmentCode");
                    report.CreateTime = query.DateTime(i, "CreateTime");
                    // When the source UpdateTime reads as DateTime.MinValue, CreateTime is used
                    // instead.
                    report.UpdateTime = query.DateTime(i, "UpdateTime") == DateTime.MinValue ? report.CreateTime : query.DateTime(i, "UpdateTime");//根据环境调整
                    report.CreateUserId = query.Int32(i, "CreateUserId");
                    report.UpdateUserId = query.Int32(i, "UpdateUserId");
                    report.IsDelete = query.Int32(i, "IsDelete");
                    report.Sort = query.Int32(i, "Sort");
                    report.Remark = query.Text(i, "Remark");
                    report.StatusName = query.Text(i, "StateCodeDetailZH");
                    count++;
                }
            }

            if (rs == null) return 0;

            // Searches back for the nearest earlier hour with nonzero readings. For begin 10:00 it
            // tries 09:00–10:00, then 08:00–09:00 and so on, up to 24 more steps, so the earliest
            // window starts 25 hours before begin.
            DateTime pdbegin, pdend;
            pdbegin = begin.AddHours(-1D);
            pdend = pdbegin.AddHours(1D);
            int a = 0;
            List<ATWDHJ> pdlists = searchpredata(srcTable, pdbegin, pdend);
            while (pdlists.Count == 0 && a <= 23)
            {
                pdbegin = pdbegin.AddHours(-1D);
                pdend = pdend.AddHours(-1D);
                pdlists = searchpredata(srcTable, pdbegin, pdend);
                a++;
            }
            // Default: the whole ProductionRate counts as this hour's yield for any equipment
            // without an earlier reading.
            for (int i = 0; i < rs.Length; i++)
            {
                rs[i].Yield = rs[i].ProductionRate;
            }
            if (pdlists.Count != 0)
            {
                foreach (var item in pdlists)
                {
                    string prode = item.EquipmentCode.ToTrim();

                    for (int i = 0; i < rs.Length; i++)
                    {
                        if (rs[i].EquipmentCode == prode)
                        {
                            long yield;
                            // Yield is the difference from the earlier reading, unless that
                            // reading is larger. Example: earlier 1200, now 1500 gives 300;
                            // earlier 1500, now 200 gives 200.
                            yield = item.ProductionRate > rs[i].ProductionRate ? rs[i].ProductionRate : rs[i].ProductionRate - item.ProductionRate;
                            rs[i].Yield = yield;
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < rs.Length; i++)
                {
                    rs[i].Yield = rs[i].ProductionRate;
                }
            }
            // 保存报表。
            int saved = Save(rs);

            // 清除报表。
            Clear(dstTable, begin);

            // Counts rows updated by Save, not rows removed by Clear.
            return saved;
        }

        /// <summary>
        /// The report table's max Id is compared with source Ids; the earliest source row after it,
        /// or the earliest row overall if the report table is empty, gives the hour. Throws when
        /// the source table has no matching row.
        /// </summary>
        private DateTime GetHour(string srcTable, string dstTable)
        {
            long max = ReportDB.Cell($"select max(Id) from {dstTable}", true).Int64();
            if (max > 0)
            {
                using (var query = ScadaDB.Query(string.Format("select min(CreateTime) from {0} where Id > {1}", srcTable, max)))
                {
                    if (!query.Success) throw new SqlException(query);
                    Apewer.Class<DateTime> mdt = query.DateTime(0);
                    if (!mdt) throw new Exception($"表 eap_app.{srcTable} 中无数据。");
                    DateTime dt = mdt.Value;
                    // Truncates to the hour, so 08:47:12 becomes 08:00:00.
                    dt = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0, 0);
                    return dt;
                }
            }
            else
            {
                using (var query = ScadaDB.Query("select min(CreateTime) from " + srcTable))
                {
                    if (!query.Success) throw new SqlException(query);
                    Apewer.Class<DateTime> mdt = query.DateTime(0);
                    if (!mdt) throw new Exception($"表 eap_app.{srcTable} 中无数据。");
                    DateTime dt = mdt.Value;
                    dt = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0, 0);
                    return dt;
                }
            }

        }

        /// <summary>
        /// Returns report rows in the order of codes. Existing rows for that hour are reused, and
        /// missing ones are inserted with only Code, the hour parts and begin as Create and Update
        /// time.
        /// </summary>
        private ATWDHJ[] Load(string dstTable, DateTime begin, string[] codes)
        {
            if (codes.IsEmpty()) return new ATWDHJ[0];

            // 执行查询。
            int esYear = begin.Year;
            int esMonth = begin.Month;
            int esDay = begin.Day;
            int esHour = begin.Hour;
            string sql = string.Format("select * from {0} where _year = {1} and _month = {2} and _day = {3} and _hour = {4}", dstTable, esYear, esMonth, esDay, esHour);
            List<ATWDHJ> list = new List<ATWDHJ>();
            using (var query = ReportDB.Query(sql))
            {
                if (!query.Success) throw new SqlException(query);
                // If the hour already holds two rows with the same Code, the first one is used.
                var dictionary = SourceUtility.Fill<ATWDHJ>(query).GroupBy(x => x.Code).ToDictionary(g => g.Key, g => g.First());
                for (int i = 0; i < codes.Length; i++)
                {
                    string id = codes[i];
                    ATWDHJ record;
                    if (dictionary.TryGetValue(id, out record))
                    {
                        list.Add(dictionary[id]);
                        continue;
                    }

                    // 创建报表行
                    record = new ATWDHJ();
                    record.Code = codes[i];
                    record.CreateTime = begin;
                    record.UpdateTime = begin;
                    record.Year = esYear;
                    record.Month = esMonth;
                    record.Day = esDay;
                    record.Hour = esHour;

                    // 插入报表行。
                    string due = ReportDB.Insert(record);
                    // A non-empty result from Insert is an error message and stops the whole pass.
                    if (due.NotEmpty()) throw new SqlException(due);

                    list.Add(record);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Updates each record in turn. On the first failure it logs Read and Code and throws,
        /// leaving earlier updates in place.
        /// </summary>
        private int Save(ATWDHJ[] records)
        {
            // 处理空数组。
            if (records.IsEmpty()) return 0;

            int saved = 0;
            for (int c = records.Length, i = 0; i < c; i++)
            {
                ATWDHJ record = records[i];
                string due = ReportDB.Update(record);
                if (due.IsEmpty())
                {
                    // 成功。
                    saved++;
                }
                else
                {
                    // 失败。
                    Logger.Write(this, "保存失败。", "Read=" + record.ReadLucid, "Code=" + record.Code, due);
                    throw new SqlException(due);
                }
            }
            return saved;
        }

        /// <summary>
        /// Runs after Save and deletes rows of that hour whose _read column is still 0. Returns the
        /// number of rows affected.
        /// </summary>
        private int Clear(string dstTable, DateTime begin)
        {
            int year = begin.Year;
            int month = begin.Month;
            int day = begin.Day;
            int hour = begin.Hour;
            string sql = string.Format("delete {0} where _year = {1} and _month = {2} and _day = {3} and _hour = {4} and _read = 0", dstTable, year, month, day, hour);
            var execute = ReportDB.Execute(sql);
            if (!execute.Success) throw new SqlException(execute);
            return execute.Rows;
        }


        /// <summary>
        /// Uses the same latest-nonzero-reading-per-equipment query as Sync, but returns only
        /// EquipmentCode and ProductionRate. An empty list means the window had no such readings.
        /// </summary>
        private List<ATWDHJ> searchpredata(string srcTable, DateTime begin, DateTime endtime)
        {
            var predatasql = $@"
select b.EquipmentCode,b.ProductionRate
from (
	select EquipmentCode, max(CreateTime) as ReadTime
	from {srcTable}
	where CreateTime >= '{begin.Lucid()}' and CreateTime < '{endtime.Lucid()}' and ProductionRate !=0 
	group by EquipmentCode
) a
left join {srcTable} b on a.EquipmentCode = b.EquipmentCode and a.ReadTime = b.CreateTime
";
            List<ATWDHJ> datalist = new List<ATWDHJ>();
            using (var query = ScadaDB.Query(predatasql))
            {
                // 处理 Query 异常。
                if (!query.Success) throw new SqlException(query);
                for (int i = 0; i < query.Rows; i++)
                {
                    ATWDHJ preproduction = new ATWDHJ();
                    preproduction.EquipmentCode = query.Text(i, "EquipmentCode");
                    //预产量
                    preproduction.ProductionRate = query.Int32(i, "ProductionRate");
                    datalist.Add(preproduction);
                }
            }
            return datalist;
        }
    }
}
