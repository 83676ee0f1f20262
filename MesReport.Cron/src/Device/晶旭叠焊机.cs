/*
 * Copies welder counter samples from the EAP database into the MesReport table
 * overlap_hourly_yield, as one row per machine per hour. The constructor picks the source table
 * from the profile name, opens both clients and calls Sync. Sync walks hour windows from the last
 * stored time, or from the earliest EAP sample when nothing is stored, up to the current hour. For
 * each window, GetOverlapHourlyYield turns cumulative counters into hourly output, using the
 * newest stored row before the window as a baseline. UpdateOrInsert then writes each machine's
 * result as a new row or over the row already stored for that hour.
 */
#nullable enable
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;
using System.Linq;
using One;
using One.MesReport.Device;

namespace One.MesReport.Cron.Device
{
    /// <summary>
    /// The attribute value is 60; all work happens in the constructor, so constructing the class
    /// runs one full sync.
    /// </summary>
    [Cron(01 * 60)]
    public class 晶旭叠焊机
    {
        /// <summary>
        /// Only the columns selected by the EAP query get filled, so OkQty stays 0 for profiles
        /// that read ProductionRate, and the reverse.
        /// </summary>
        public class OvWelder
        {
            public long Id { get; set; }
            public long OkQty { get; set; }
            public long ProductionRate { get; set; }
            public string EquipmentCode { get; set; }
            public DateTime CreateTime { get; set; }
        }
        public 晶旭叠焊机()
        {
            string srcTable = null;
            // Any profile not listed returns before a database is opened.
            switch (OneProgram.ProfileName)
            {
                case "alralor": srcTable = "OvWelder";break;
                case "九江晶旭":
                case "telvofen":
                case "calsatro":
                    srcTable = "OverWelder";
                    break;
                default:
                    return;
            }

            if (!OneSources.ContainsEAP)
                return;

            // Both clients are disposed after Sync, even when Sync throws.
            using (IDbClient report = OneSources.MesReport(true))
            using (IDbClient eap = OneSources.EAP(true))
                Sync(report, eap, srcTable);
        }

        /// <summary>
        /// EAP同步数据到 MesReport 数据库
        /// </summary>
        /// <param name="report">MesReport 数据源</param>
        /// <param name="eap">EAP 数据源</param>
        /// <param name="srcTable">数据表名</param>
        private void Sync(IDbClient report, IDbClient eap,string srcTable)
        {
            // GetReportMaxDatetime hardcodes this same table name, so the two must change
            // together.
            var targetTable = "overlap_hourly_yield";

            // 查找目标表(report) 数据时间边界值，无数据则使用EAP的数据库时间min
            var beginTime = GetReportMaxDatetime(report)??GetEapMaxDateTime(eap,srcTable);
            // This is reached only when the report table has no time and the EAP lookup also gave
            // none.
            if(beginTime == null)
                throw new Exception($"EAP 的 {srcTable} 表中没有数据。");

            // Starting at the hour of the last stored time computes that hour again, and
            // UpdateOrInsert overwrites its row rather than adding a second one. The DateTime.Now
            // fallback is not reached, because null was rejected above.
            var intervalHours = beginTime?.AlignHour() ?? DateTime.Now.AlignHour();
            // Each pass covers the window [hour, hour+1). Example: start 08:00 and now 10:20 give
            // windows 08–09, 09–10 and 10–11, then 11:00 is later than now and the loop stops, so
            // the current partial hour is included.
            while (true)
            {
                var _endTime = intervalHours.AddHours(1);
                var result = GetOverlapHourlyYield(targetTable, srcTable, intervalHours, _endTime, eap, report);
                // Null means the EAP query failed or the window had no samples; that hour is
                // skipped and the walk goes on.
                if(result.NotNull())
                    UpdateOrInsert(result, targetTable, report);

                intervalHours = intervalHours.AddHours(1);
                if(intervalHours > DateTime.Now) break;
            }
        }

        /// <summary>
        /// Results are written one at a time, and a failed write throws, so later machines and
        /// hours are not written in that run.
        /// </summary>
        private void UpdateOrInsert(OverlapHourlyYield[] overlapHourlyYields, string targetTable, IDbClient report)
        {
            for (int i = 0; i < overlapHourlyYields.Count(); i++)
            {
                var stationCode = overlapHourlyYields[i].EquipmentCode;
                var time = overlapHourlyYields[i].LatestCreateTime;

                // LatestCreateTime comes from the newest sample in the window, so its hour is the
                // window being written.
                DateTime hourOfTime = ((DateTime)time).AlignHour();
                var hourlyData = GetOverlapHourlyYieldByWks(targetTable, stationCode, hourOfTime, report);

                // No stored row at or after that hour for this machine means the hour is new.
                if (hourlyData.IsDefault() || hourlyData.IsNull())
                {
                    // 执行插入
                    var insertRet = report.Insert(overlapHourlyYields[i], null, true);
                    // Insert returns a message string, and any non-empty message is treated as an
                    // error.
                    if (insertRet.NotEmpty())
                        throw new SqlException(insertRet, null);
                }
                else
                {
                    // 执行更新
                    var updateSql = $@"UPDATE
                                        {targetTable}
                                    SET
                                        latest_id = '{overlapHourlyYields[i].LatestId}',
                                        latest_create_time = '{overlapHourlyYields[i].LatestCreateTime}',
                                        latest_ok_qty = '{overlapHourlyYields[i].LatestOkQty}',
                                        latest_ng_qty = '{overlapHourlyYields[i].LatestNgQty}',
                                        stamp = '{overlapHourlyYields[i].Stamp}',
                                        lucid = '{overlapHourlyYields[i].Lucid}',
                                        yield_ok = '{overlapHourlyYields[i].YieldOk}',
                                        yield_ng = '{overlapHourlyYields[i].YieldNg}'
                                    WHERE
                                        latest_id = '{hourlyData.LatestId}'";
                    // The stored row is found by its own latest_id and every field is overwritten,
                    // including latest_id, which moves to the newest sample's id.
                    if (!report.Execute(updateSql, null, false).Success)
                        throw new SqlException(updateSql, null);
                }
            }
        }
        /// <summary>
        /// Single quotes in the equipment code are doubled. Rows at or after the hour start come
        /// newest first, and the first one is returned, or the default when none match.
        /// </summary>
        private OverlapHourlyYield GetOverlapHourlyYieldByWks(string targetTable, string equipmentCode, DateTime time, IDbClient report)
        {
            var sql = $"SELECT * FROM {targetTable} WHERE equipment_code = '{equipmentCode?.Replace("'", "''")}' AND latest_create_time >= '{time}'  ORDER BY latest_create_time DESC";
            using (IQuery row = report.Query(sql, null))
            {
                return row.Fill<OverlapHourlyYield>().FirstOrDefault();
            }
        }

        /// <summary>
        /// Takes the maximum across all machines. On an empty table the maximum is NULL, and the
        /// Text check turns that into a null return so Sync falls back to EAP.
        /// </summary>
        private DateTime? GetReportMaxDatetime(IDbClient report)
        {
            var sql = $"SELECT max({"latest_create_time"}) as {"latest_create_time"} FROM {"overlap_hourly_yield"}";
            using (IQuery row = report.Query(sql, null))
            {
                if (!row.Success)
                    throw new SqlException(row, null);

                if (row.Rows > 0 && row.Text(0, 0) != null)
                    return (DateTime)row.DateTime(0, "latest_create_time");
            }

            return null;
        }

        /// <summary>
        /// Despite the name, this selects the earliest CreateTime, so a backfill into an empty
        /// report table starts at the first EAP sample.
        /// </summary>
        private DateTime? GetEapMaxDateTime(IDbClient eap,string srcTable)
        {
            var sql = $"SELECT min({"CreateTime"}) as {"CreateTime"} FROM {srcTable}";
            using (IQuery row = eap.Query(sql, null))
            {
                if (!row.Success)
                    throw new SqlException(row, null);

                if (row.Rows > 0)
                    return (DateTime)row.DateTime(0, "CreateTime");
            }
            return null;
        }

        /// <summary>
        /// Returns one row per machine seen in [beginTime, endTime), or null when the EAP query
        /// fails or finds nothing.
        /// </summary>
        private OverlapHourlyYield[] GetOverlapHourlyYield(string targetTable, string srcTable, DateTime beginTime, DateTime endTime, IDbClient eap, IDbClient report)
        {
            List<OverlapHourlyYield> overlapHourlyYields = new List<OverlapHourlyYield>();
           
            // Takes the newest stored row per machine from before beginTime; its
            // latest_ok_qty is the starting counter for the first sample of this hour.
            var reportDataSql = $@"WITH RankedData AS (
                            SELECT
                                equipment_code,
                                latest_ok_qty,
                                latest_create_time,
                                ROW_NUMBER() OVER (
                                    PARTITION BY equipment_code
                                    ORDER BY
                                        latest_create_time DESC
                                ) AS rn
                            FROM {targetTable}
                            WHERE latest_create_time < '{beginTime}'
                        )
                        SELECT
                            equipment_code,
                            latest_ok_qty
                        FROM
                            RankedData
                        WHERE
                            rn = 1;";
            // Rows stored before beginTime are the only source of baselines, so recomputing an
            // hour never uses that hour's own stored row as its baseline.
            using (IQuery row = report.Query(reportDataSql, null))
            {
                var reportData = row.Fill<OverlapHourlyYield>();
                // Holds earlier stored rows only; the matching below is by EquipmentCode, so a
                // machine with no earlier stored row gets no baseline.
                overlapHourlyYields.Add(reportData);
            }

            // The half-open window puts each sample in exactly one hour.
            var eapSqlStr = $"SELECT Id,OkQty,EquipmentCode,CreateTime FROM {srcTable} WHERE CreateTime >= '{beginTime}' AND CreateTime < '{endTime}' ORDER BY CreateTime";
            // These profiles keep the counter in ProductionRate instead of OkQty, matching the
            // OverWelder case in the constructor.
            if (OneProgram.ProfileName == "九江晶旭" || OneProgram.ProfileName == "telvofen" || OneProgram.ProfileName == "calsatro")
            {
               eapSqlStr = $"SELECT Id,ProductionRate,EquipmentCode,CreateTime FROM {srcTable} WHERE CreateTime >= '{beginTime}' AND CreateTime < '{endTime}' ORDER BY CreateTime";
            }

            using (IQuery eapSql = eap.Query(eapSqlStr, null))
            {
                if (!eapSql.Success || eapSql.Rows < 1)
                    return null;
                List<OverlapHourlyYield> result = new List<OverlapHourlyYield>();
                var OvWelder = eapSql.Fill<OvWelder>();
                // Each station comes from an actual sample, so each data list below has at least
                // one element, and FirstOrDefault/LastOrDefault return a sample.
                List<string> stations = OvWelder.Select(x=>x.EquipmentCode).Distinct().ToList();
                if (OneProgram.ProfileName == "九江晶旭" || OneProgram.ProfileName == "telvofen" || OneProgram.ProfileName == "calsatro")
                {

                    for (int j = 0; j < stations.Count(); j++)
                    {
                        // Descending order puts the newest sample at index 0 and the oldest last.
                        var data = OvWelder.FindAll(x => x.EquipmentCode == stations[j]).OrderByDescending(y => y.CreateTime).ToList();

                        long yieldOk = 0;
                        // Pairwise rises are summed, and a drop counts as a reset that adds the
                        // newer value in full. Example: oldest-to-newest 100, 130, 5, 20 give 15 +
                        // 5 + 30 = 50.
                        for (int i = 0; i < data.Count() - 1; i++)
                        {
                            if (data[i].ProductionRate >= data[i + 1].ProductionRate)
                            {
                                yieldOk += data[i].ProductionRate - data[i + 1].ProductionRate;
                            }
                            else
                            {
                                yieldOk += data[i].ProductionRate;
                            }
                        }
                        // Matched by equipment code against the baselines loaded above.
                        var report1 = overlapHourlyYields.Find(x=>x.EquipmentCode == stations[j]);
                        if (report1.NotNull())
                        {
                            // Links this hour to the last stored row before it, so the
                            // rise across the hour boundary is counted once. Example: stored 90
                            // and oldest sample 100 add 10; a lower value is treated as a reset
                            // and added in full.
                            if (data.LastOrDefault().ProductionRate >= report1.LatestOkQty)
                            {
                                yieldOk += data.LastOrDefault().ProductionRate - report1.LatestOkQty;
                            }
                            else
                            {
                                yieldOk += data.LastOrDefault().ProductionRate;
                            }
                        }
                        else
                        {
                            // With no earlier stored row, the oldest sample's whole
                            // counter value is counted as this hour's output.
                            yieldOk += data.LastOrDefault().ProductionRate;
                        }
                        OverlapHourlyYield overlapHourlyYield = new OverlapHourlyYield();
                        overlapHourlyYield.Store = "EAP";
                        overlapHourlyYield.AreaNo = 0;
                        overlapHourlyYield.EquipmentCode = stations[j];
                        // The newest sample's id, time and counter become this row's latest
                        // values, so the next hour's baseline query reads this counter.
                        overlapHourlyYield.LatestId = data.FirstOrDefault().Id;
                        overlapHourlyYield.LatestCreateTime = data.FirstOrDefault().CreateTime;
                        overlapHourlyYield.LatestOkQty = data.FirstOrDefault().ProductionRate;
                        // NG is not tracked from EAP, so it is always 0.
                        overlapHourlyYield.LatestNgQty = 0;
                        // Stamp and Lucid record when this run happened, not when the sample was
                        // taken.
                        overlapHourlyYield.Stamp = DateTime.Now.Stamp();
                        overlapHourlyYield.Lucid = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        overlapHourlyYield.YieldOk = yieldOk;
                        overlapHourlyYield.YieldNg = 0;
                        result.Add(overlapHourlyYield);

                    }
                }
                else
                {
                    // Same calculation as above, reading OkQty for the remaining profile.
                    for (int j = 0; j < stations.Count(); j++)
                    {
                        var data = OvWelder.FindAll(x => x.EquipmentCode == stations[j]).OrderByDescending(y => y.CreateTime).ToList();
                        long yieldOk = 0;
                        for (int i = 0; i< data.Count() - 1; i++)
                        {
                            if(data[i].OkQty >= data[i+1].OkQty)
                            {
                                yieldOk += data[i].OkQty- data[i+1].OkQty;
                            }
                            else
                            {
                                yieldOk += data[i].OkQty;
                            }
                        }
                        var report1 = overlapHourlyYields.Find(x => x.EquipmentCode == stations[j]);
                        if (report1.NotNull())
                        {
                            if (data.LastOrDefault().OkQty >= report1.LatestOkQty)
                            {
                                yieldOk += data.LastOrDefault().OkQty - report1.LatestOkQty;
                            }
                            else
                            {
                                yieldOk += data.LastOrDefault().OkQty;
                            }
                        }
                        else
                        {
                            yieldOk += data.LastOrDefault().OkQty;
                        }
                        
                        OverlapHourlyYield overlapHourlyYield = new OverlapHourlyYield();
                        overlapHourlyYield.Store = "EAP";
                        overlapHourlyYield.AreaNo = 0;
                        overlapHourlyYield.EquipmentCode = stations[j];
                        overlapHourlyYield.LatestId = data.FirstOrDefault().Id;
                        overlapHourlyYield.LatestCreateTime = data.FirstOrDefault().CreateTime;
                        overlapHourlyYield.LatestOkQty = data.FirstOrDefault().OkQty;
                        overlapHourlyYield.LatestNgQty = 0;
                        overlapHourlyYield.Stamp = DateTime.Now.Stamp();
                        overlapHourlyYield.Lucid = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        overlapHourlyYield.YieldOk = yieldOk;
                        overlapHourlyYield.YieldNg = 0;
                        result.Add(overlapHourlyYield);

                    }

                }
                // One element per distinct station in the window.
                return result.ToArray();
            }

        }

    }
}
