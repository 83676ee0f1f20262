/*
 * For the "calsatro" profile with an EAP source, records for every minute the first OverWelder row
 * of each equipment code into overlap_minute_yield. Sync resumes from the latest First_create_time
 * in the report, or else from the earliest EAP CreateTime, and throws if neither exists. It then
 * walks minute by minute up to the current time. For each minute it reads the earliest row per
 * EquipmentCode, skips rows whose Id is already stored as First_id, and inserts the rest one at a
 * time. Any insert error throws SqlException and ends the run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Apewer;
using Apewer.Source;
using One.MesReport.Device;

namespace One.MesReport.Cron.Device
{
    /// <summary>
    /// Runs every minute but does nothing unless the profile is "calsatro" and an EAP source
    /// exists.
    /// </summary>
    [Cron(60)]
    public class 叠焊机每分钟产量
    {
        /// <summary>
        /// Returns without opening any client unless both the profile and the EAP source check
        /// pass.
        /// </summary>
        public 叠焊机每分钟产量()
        {
            string srcTable = null;
            if (OneProgram.ProfileName == "calsatro")
            {
                srcTable = "OverWelder";
            }
            else
            {
                return;
            }
            if (!OneSources.ContainsEAP)
            {
                return;
            }

            using (IDbClient report = OneSources.MesReport(true))
            {
                using (IDbClient eap = OneSources.EAP(true))
                {
                    Sync(report, eap, srcTable);
                }
            }
        }


        void Sync(IDbClient report, IDbClient eap, string srcTable)
        {
            string targetTable = "overlap_minute_yield";
            // The minute of the last stored record is processed again on the next run; the
            // First_id check in GetOverlapMinuteYield keeps rows already stored from being added
            // twice.
            DateTime? datetime = GetReportMaxDatetime(report, targetTable);
            if (datetime == null)
            {
                datetime = GetEapMaxDateTime(eap, srcTable); 
            }
            if (datetime == null)
            {
                throw new Exception("EAP 的 " + srcTable + " 表中没有数据。");
            }
            
            var beginTime = datetime.Value.AlignMinute();
            // The do-while runs at least once, even when beginTime is later than now. Example:
            // with beginTime 10:05 and now 10:07:30, the minutes 10:05, 10:06 and 10:07 are
            // processed.
            do
            {
                var overlapMinuteYields = GetOverlapMinuteYield(targetTable, srcTable, beginTime, eap, report);
                if (overlapMinuteYields.NotNull())
                {
                    Insert(overlapMinuteYields, targetTable, report);
                }
                beginTime = beginTime.AddMinutes(1);
            }
            while (beginTime <= DateTime.Now);
        }

        /// <summary>
        /// Rows are inserted one by one, and the first error throws. Rows inserted before it stay
        /// in the table.
        /// </summary>
        void Insert(OverlapMinuteYield[] overlapMinuteYield, string targetTable, IDbClient report)
        {
            for (int i = 0; i < overlapMinuteYield.Count(); i++)
            {
                var error = report.Insert(overlapMinuteYield[i]);
                if (error.NotEmpty())
                {
                    throw new SqlException(error);
                }
            }

        }

        /// <summary>
        /// ROW_NUMBER, partitioned by EquipmentCode and ordered by CreateTime, keeps only rn = 1.
        /// That is the earliest row of each equipment within the window from beginTime up to one
        /// minute later. The window bounds are written into the SQL through the DateTime's default
        /// string form.
        /// </summary>
        OverlapMinuteYield[] GetOverlapMinuteYield(string targetTable, string srcTable, DateTime beginTime, IDbClient eap, IDbClient report)
        {
            var result = new List<OverlapMinuteYield>();
            var sql = $@"SELECT Id,ProductionRate,EquipmentCode,CreateTime
                            FROM (SELECT Id,ProductionRate,EquipmentCode,CreateTime,
                            ROW_NUMBER() OVER (PARTITION BY EquipmentCode ORDER BY CreateTime ) as rn
                            FROM OverWelder
                            WHERE CreateTime >= '{beginTime}'
                            AND CreateTime < '{beginTime.AddMinutes(1)}'
                            ) subquery
                            WHERE rn = 1";
            // Every First_id in the table is read for each minute processed, with no time filter.
            var FoundIds = @"SELECT First_id FROM overlap_minute_yield";
            var reportFindOverlapMinuteYields = new List<OverlapMinuteYield>();
            //获得已插入的记录
            using (IQuery query = report.Query(FoundIds))
            {
                var temp = query.Fill<OverlapMinuteYield>();
                reportFindOverlapMinuteYields.AddRange(temp);
            }
            var reportFindOverlapMinuteYieldsIds = reportFindOverlapMinuteYields.Select(x => x.FirstId).ToList();
            using (IQuery query = eap.Query(sql))
            {
                var ovWelders = query.Fill<OvWelder>().ToList();
                var equipmentCode = ovWelders.Select(x => x.EquipmentCode).Distinct().ToArray();
                for (int i = 0; i < equipmentCode.Length; i++)
                {
                    var _code = equipmentCode[i];
                    // The query yields one row per code, so Find returns that row.
                    var ovwelder = ovWelders.Find(x => x.EquipmentCode == _code);
                    //获取是否已经存入报表数据库
                    var find = reportFindOverlapMinuteYieldsIds.FindAll(x => x == ovwelder.Id).Any();
                    if (find) continue;
                    // OkQty is taken from ProductionRate; NgQty is fixed at 0, Store at "EAP" and
                    // AreaNo at 0.
                    var overlapMinuteYield = new OverlapMinuteYield()
                    {
                        Store = "EAP",
                        AreaNo = 0,
                        EquipmentCode = _code,
                        FirstId = ovwelder.Id,
                        FirstCreateTime = ovwelder.CreateTime,
                        FirstOkQty = ovwelder.ProductionRate,
                        FirstNgQty = 0,
                    };
                    result.Add(overlapMinuteYield);
                }
            }
            return result.ToArray();

        }

        /// <summary>
        /// A failed query throws. An aggregate over an empty table still returns one row with a
        /// null cell, so the null check on the text makes this return null instead of casting.
        /// </summary>
        DateTime? GetReportMaxDatetime(IDbClient report, string targetTable)
        {

            var sql = "SELECT max(First_create_time) as First_create_time FROM " + targetTable;

            using (IQuery query = report.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                if (query.Rows > 0)
                {
                    if (query.Text(0, 0) != null)
                    {

                        return (DateTime)query.DateTime(0, "First_create_time");

                    }

                }
            }
            return null;
        }

        /// <summary>
        /// Returns the earliest CreateTime in srcTable and throws if the query fails.
        /// </summary>
        DateTime? GetEapMaxDateTime(IDbClient eap, string srcTable)
        {
            var sql = "SELECT min(CreateTime) as CreateTime FROM " + srcTable;

            using (IQuery query = eap.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                if (query.Rows > 0)
                {
                    return (DateTime)query.DateTime(0, "CreateTime");

                }
            }
            return null;
        }
        /// <summary>
        /// Receives rows from the per-minute EAP query; the selected columns fill Id,
        /// ProductionRate, EquipmentCode and CreateTime.
        /// </summary>
        public class OvWelder
        {
            public long Id { get; set; }
            public long OkQty { get; set; }
            public long ProductionRate { get; set; }
            public string EquipmentCode { get; set; }
            public System.DateTime CreateTime { get; set; }
        }
    }
}
