/*
 * Computes hourly OK and NG welding output per station from the snapshots in an EAP source table,
 * and stores one row per station and hour in welding_hourly_yield. The constructor runs only for
 * two profile names and when an EAP source exists, then calls Sync with both open clients. Sync
 * walks hour by hour from the newest stored latest_create_time, or from the earliest source
 * CreateTime, up to the current hour. For each hour, GetWeldingHourlyYield turns the snapshots
 * into counts measured against the last stored row before that hour, and UpdateOrInsert writes
 * them. Each stored row's latest quantities become the baseline for the next hour.
 */
namespace One.MesReport.Cron.Device
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Apewer;
    using Apewer.Source;
    using One;
    using One.MesReport;
    using One.MesReport.Device;

    [Cron(minutelyInterval: 60)]
    public class 晶旭串焊机小时产量
    {
        /// <summary>
        /// One source snapshot, filled from the columns Id, OkQty, NgQty, EquipmentCode and
        /// CreateTime; OkQty and NgQty are handled as counters whose differences give the output.
        /// </summary>
        public class Welding
        {
            /// <summary>
            /// WorkOrderStationProductionId
            /// </summary>
            public long Id { get; set; }
            public long OkQty { get; set; }
            public long NgQty { get; set; }
            public long ProductionRate { get; set; }
            /// <summary>
            /// Station
            /// </summary>
            public string EquipmentCode { get; set; }
            public DateTime CreateTime { get; set; }
        }
        public 晶旭串焊机小时产量()
        {
            string srcTable = null;
            // Any other profile returns without touching either database.
            switch (OneProgram.ProfileName)
            {
                case "alralor":
                case "九江晶旭":
                    srcTable = "LineWelder";
                    break;
                default:
                    return;
            }

            if (OneSources.ContainsEAP == false)
            {
                return;
            }

            using (var report = OneSources.MesReport(true))
            using (var scada = OneSources.EAP(true))
            {
                Sync(report, scada, srcTable);
            }
        }

        private void Sync(IDbClient report, IDbClient eap, string srcTable)
        {
            var targetTable = "welding_hourly_yield";
            // Because the walk resumes from the newest stored time, that time's hour is computed
            // and written again on every run.
            var lastDatetime = GetReportMaxDatetime(report);
            if (lastDatetime == null)
            {
                lastDatetime = GetEapMaxDateTime(eap, srcTable);
            }
            if (lastDatetime == null)
            {
                throw new Exception($"EAP 的 {srcTable} 表中没有数据。");
            }

            // The do-while always handles at least one hour and includes the hour that contains
            // now: starting from 09:00 with the clock at 11:15, the hours starting 09:00, 10:00
            // and 11:00 are processed, and the loop stops at 12:00.
            var beginTime = lastDatetime.Value.AlignHour();
            do
            {
                var endTime = beginTime.AddHours(1);
                var weldingHourlyYields = GetWeldingHourlyYield(targetTable, srcTable, beginTime, endTime, eap, report);
                // null means the source query failed or the hour had no snapshots, so nothing is
                // written for that hour.
                if (weldingHourlyYields.NotNull())
                {
                    UpdateOrInsert(weldingHourlyYields, targetTable, report);
                }
                beginTime = beginTime.AddHours(1);
            } while (beginTime <= DateTime.Now);
        }

        /// <summary>
        /// For each computed station row, looks for a stored row of the same equipment at or after
        /// the hour of its latest snapshot. If none is found the row is inserted; otherwise the
        /// stored row is overwritten by matching its latest_id. Any failure throws and leaves the
        /// later rows unwritten.
        /// </summary>
        private void UpdateOrInsert(WeldingHourlyYield[] weldingHourlyYields, string targetTable, IDbClient report)
        {
            for (int i = 0; i < weldingHourlyYields.Count(); i++)
            {
                var code = weldingHourlyYields[i].EquipmentCode;
                var currentCreateTime = weldingHourlyYields[i].LatestCreateTime;
                var alignHour = currentCreateTime.AlignHour();
                var item = GetWeldingHourlyYieldByWks(targetTable, code, alignHour, report);
                if (item.IsNull() || item.IsDefault())
                {
                    var halt2 = (report as IDbOrm).Insert(weldingHourlyYields[i]);
                    if (halt2.NotEmpty())
                    {
                        throw new SqlException(halt2);
                    }
                    continue;
                }

                // Every stored row sharing the found latest_id is updated, and the computed values
                // replace the stored ones rather than adding to them.
                var sqlUpdate = $@"UPDATE
	                                    welding_hourly_yield
                                    SET
	                                    latest_id = '{weldingHourlyYields[i].LatestId}',
	                                    latest_create_time = '{weldingHourlyYields[i].LatestCreateTime}',
	                                    latest_ok_qty = '{weldingHourlyYields[i].LatestOkQty}',
	                                    latest_ng_qty = '{weldingHourlyYields[i].LatestNgQty}',
	                                    stamp = '{weldingHourlyYields[i].Stamp}',
	                                    lucid = '{weldingHourlyYields[i].Lucid}',
	                                    yield_ok = '{weldingHourlyYields[i].YieldOk}',
	                                    yield_ng = '{weldingHourlyYields[i].YieldNg}'
                                    WHERE
	                                    latest_id = '{item.LatestId}'";
                var halt3 = (report as IDbAdo).Execute(sqlUpdate);
                if (!halt3.Success)
                {
                    throw new SqlException(sqlUpdate);
                }
            }
        }

        /// <summary>
        /// 获取 生产计划 的小时产量记录。
        /// </summary>
        /// <param name="targetTable">目标表</param>
        /// <param name="equipmentCode"></param>
        /// <param name="time">年月日时</param>
        /// <param name="report"></param>
        /// <returns></returns>
        private WeldingHourlyYield GetWeldingHourlyYieldByWks(string targetTable, string equipmentCode, DateTime time, IDbClient report)
        {
            // Single quotes in the code are doubled before it goes into the SQL literal; rows come
            // newest first, and FirstOrDefault gives the default when none match.
            var safeCode = equipmentCode?.Replace("'", "''");
            string sql = $"SELECT * FROM {targetTable} WHERE equipment_code = '{safeCode}' AND latest_create_time >= '{time}'  ORDER BY latest_create_time DESC";
            using (var query = (report as IDbAdo).Query(sql))
            {
                return query.Fill<WeldingHourlyYield>().FirstOrDefault();
            }
        }

        /// <summary>
        /// 获取 生产计划 的最后记录时间。
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        private DateTime? GetReportMaxDatetime(IDbClient report)
        {
            // Returns null when the query yields no row or its first cell reads as null; otherwise
            // returns the newest latest_create_time.
            string sql = "SELECT max(latest_create_time) as latest_create_time FROM welding_hourly_yield";
            using (var query = (report as IDbAdo).Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                if (query.Rows > 0 && query.Text(0, 0).NotNull())
                {
                    return query.DateTime(0, "latest_create_time").Value;
                }
                return null;
            }
        }

        /// <summary>
        /// 获取 eap 的第一记录时间
        /// </summary>
        /// <returns></returns>
        private DateTime? GetEapMaxDateTime(IDbClient eap, string srcTable)
        {
            // Returns the earliest CreateTime in the source table, which Sync uses only when the
            // report table gives no time.
            string sql = $"SELECT min(CreateTime) as CreateTime FROM {srcTable}";
            using (var query = (eap as IDbAdo).Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                if (query.Rows > 0)
                {
                    return query.DateTime(0, "CreateTime").Value;
                }
                return null;
            }
        }

        /// <summary>
        /// 获取 生产计划 的小时产量记录。
        /// </summary>
        /// <param name="targetTable">目标表</param>
        /// <param name="srcTable">源表</param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <param name="eap"></param>
        /// <param name="report"></param>
        /// <returns></returns>
        private WeldingHourlyYield[] GetWeldingHourlyYield(string targetTable, string srcTable, DateTime beginTime, DateTime endTime, IDbClient eap, IDbClient report)
        {
            //从 生产计划 找出当前小时的最后一条记录
            var weldingHourlyYields = new List<WeldingHourlyYield>();
            // For each equipment code, picks the stored row with the greatest latest_create_time
            // before beginTime; its latest quantities are the baseline that this hour's earliest
            // snapshot is compared with.
            var sql1 = $@"WITH RankedData AS (
                            SELECT
                                equipment_code,
                                latest_ok_qty,
                                latest_ng_qty,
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
                            latest_ok_qty,
                            latest_ng_qty
                        FROM
                            RankedData
                        WHERE
                            rn = 1;";
            using (var query1 = (report as IDbAdo).Query(sql1))
            {
                var weldingHourlyYield = query1.Fill<WeldingHourlyYield>();
                weldingHourlyYields.AddRange(weldingHourlyYield);
            }

            //计算小时产量关键是先得到 上一小时的不良数据，再进行计算
            var sql2 = $@"SELECT Id,OkQty,NgQty,EquipmentCode,CreateTime FROM {srcTable} WHERE CreateTime >= '{beginTime}' AND CreateTime < '{endTime}' ORDER BY CreateTime";
            // Snapshots come from [beginTime, endTime), so one stamped exactly on the hour belongs
            // to the later hour.
            using (var query2 = (eap as IDbAdo).Query(sql2))
            {
                if (!query2.Success || query2.Rows < 1)
                {
                    return null;
                }
                var weldings = new List<WeldingHourlyYield>();
                var items = query2.Fill<Welding>();
                var stations = items.Select(x => x.EquipmentCode).Distinct().ToList();
                for (int i = 0; i < stations.Count(); i++)
                {
                    // One station's snapshots are sorted newest first, so goods[0] is the latest
                    // of the hour and the last element the earliest.
                    var goods = items.FindAll(x => x.EquipmentCode == stations[i]).OrderByDescending(y => y.CreateTime).ToList();
                    Int64 yieldOk = 0;
                    Int64 yieldNg = 0;
                    // Sums the output between neighbouring snapshots; a newer OK counter below the
                    // older one is taken as a reset, and the newer value counts in full. For OK
                    // values 130, 120, 5, 100 (newest to oldest) this adds 10, 115 and 5, giving
                    // 130. The NG counter follows the branch chosen by the OK comparison, and with
                    // a single snapshot the loop adds nothing.
                    for (int j = 0; j < goods.Count() - 1; j++)
                    {
                        if (goods[j].OkQty >= goods[j + 1].OkQty)
                        {
                            yieldOk = yieldOk + goods[j].OkQty - goods[j + 1].OkQty;
                            yieldNg = yieldNg + goods[j].NgQty - goods[j + 1].NgQty;
                        }
                        else
                        {
                            yieldOk = yieldOk + goods[j].OkQty;
                            yieldNg = yieldNg + goods[j].NgQty;
                        }
                    }

                    // 累加上一小时跟下一小时的差值
                    var lastWelding = weldingHourlyYields.Find(x => x.EquipmentCode == stations[i]);
                    // The baseline is the last row stored before this hour. For example, a
                    // previous latest of 500 and an earliest snapshot this hour of 530 adds 30.
                    if (lastWelding.NotNull())
                    {
                        // The same reset rule applies against the baseline: an earliest snapshot
                        // whose OK count is below the stored latest OK count adds its own full
                        // value.
                        if (goods.LastOrDefault().OkQty >= lastWelding.LatestOkQty)
                        {
                            yieldOk += goods.LastOrDefault().OkQty - lastWelding.LatestOkQty;
                            yieldNg += goods.LastOrDefault().NgQty - lastWelding.LatestNgQty;
                        }
                        else
                        {
                            yieldOk += goods.LastOrDefault().OkQty;
                            yieldNg += goods.LastOrDefault().NgQty;
                        }
                    }
                    else
                    {
                        // With no earlier stored row for this station, the earliest snapshot's full
                        // counter is counted as output for this hour.
                        yieldOk += goods.LastOrDefault().OkQty;
                        yieldNg += goods.LastOrDefault().NgQty;
                    }

                    // The newest snapshot's id, time and counters become the row's latest fields,
                    // which the next hour's baseline query reads; Stamp and Lucid take the current
                    // clock, not the snapshot time.
                    weldings.Add(new WeldingHourlyYield
                    {
                        Store = "EAP",
                        AreaNo = 0,
                        EquipmentCode = stations[i],
                        LatestId = goods.FirstOrDefault().Id,
                        LatestCreateTime = goods.FirstOrDefault().CreateTime,
                        LatestOkQty = goods.FirstOrDefault().OkQty,
                        LatestNgQty = goods.FirstOrDefault().NgQty,
                        Stamp = DateTime.Now.Stamp(),
                        Lucid = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                        YieldOk = yieldOk,
                        YieldNg = yieldNg
                    });
                }
                return weldings.ToArray();
            }
        }
    }
}
