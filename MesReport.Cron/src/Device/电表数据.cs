/*
 * Copies hourly minimum and maximum meter readings from the EAP Power table into the EnergyPower
 * report table, inserting rows that have no match and updating those that do. The constructor
 * opens both clients and calls Sync, which takes a start hour from GetHour and passes it to the
 * worker overload. That overload reads every hour from the start onward in a single query. The
 * clients are passed as arguments instead of being kept in fields.
 */
using Apewer;
using Apewer.Source;
using One;
using One.MesReport;
using One.MesReport.Cron;
using One.MesReport.Device;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesReport.Cron.Device
{
    [Cron(60)]
    public class 电表数据
    {

        public 电表数据()
        {
            if (!OneSources.ContainsEAP) return;
            using (var report = OneSources.MesReport())
            using (var eap = OneSources.EAP())
            {
                // 立即执行同步操作。
                while (Sync(eap, report)) ;
            }
        }
        bool Sync(IDbClient eap, IDbClient report)
        {
            var srcTable = "Power";
            var dstTable = TableAttribute.Parse<EnergyPower>().Name;

            var hour = GetHour(report, srcTable, dstTable);
            if (hour.Stamp() < 1) return false;

            int count = Sync(eap, report, srcTable, dstTable, hour);
            Logger.Write(this, $"已同步汇总数据结果 {count} 行。", hour.Lucid(true, true));
            // One pass reads every hour from the start hour on, so the constructor loop ends here.
            return false;
        }

        int Sync(IDbClient eap, IDbClient report, string srcTable, string dstTable, DateTime begin)
        {
            if (Program.CronBreaking) return 0;
            string start = begin.Lucid(true, true, true, true);

            // Groups the nonzero readings since start by code, by date (style 23 gives
            // yyyy-mm-dd), by hour of day and by unit. Each group's min and max are the lowest and
            // highest readings in that hour.
            string sql = $@"
select EquipmentCode,convert(varchar,CreateTime,23) date1,DATEPART(HH,CreateTime) time1,min(PowerVal) minPower,max(PowerVal) maxPower,PowerUnit from [eap_app].[dbo].[Power]
  where PowerVal <> 0 and CreateTime >= '{start}'
  group by EquipmentCode,convert(varchar,CreateTime,23),DATEPART(HH,CreateTime),PowerUnit
";
            List<EnergyPower> list = new List<EnergyPower>();
            using (var src = eap.Query(sql))
            {
                if (!src.Success) throw new SqlException(src);
                list = new List<EnergyPower>(src.Fill<EnergyPower>());
            }

            if (list.Count() == 0) return 0;

            foreach (var item in list)
            {
                // A match uses code, date and hour only, with the values passed through Escape;
                // the unit is not compared, so groups that differ only by unit update the same
                // row.
                string sql2 = "select * from " + dstTable + " where equipmentcode = '" + Escape(item.EquipmentCode) + "' and date1 = '" + Escape(item.Date1) + "' and time1 = '" + Escape(item.Time1) + "'"; //通过code查询表中是否存在这个数据
                using (var query = report.Query(sql2))
                {
                    if (!query.Success) throw new SqlException(query);
                    if (query.Rows == 0)
                    {
                        var err = report.Insert(item);
                        if (err.NotEmpty()) throw new SqlException(err);
                    }
                    else
                    {
                        // Taking the Key of the first matching row makes the Update replace that
                        // row instead of adding one.
                        item.Key = query.Fill<EnergyPower>()[0].Key;
                        var err = report.Update(item);
                        if (err.NotEmpty()) throw new SqlException(err);
                    }
                }

            }
            return list.Count();
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal; null becomes an
        /// empty string.
        /// </summary>
        static string Escape(object value)
        {
            if (value == null) return "";
            return value.ToString().Replace("'", "''");
        }

        DateTime GetHour(IDbClient report, string srcTable, string dstTable)
        {
            // Starts two hours before the latest _updated value so those hours are read again: an
            // update at 10:25 gives a start of 08:00.
            var value = report.Cell($"select max(_updated) from {dstTable}").Int64();
            if (value > 0)
            {
                var updated = value.DateTime().AddHours(-2);
                return (updated = new DateTime(updated.Year, updated.Month, updated.Day, updated.Hour, 0, 0));
            }
            else
            {
                // With an empty report table, syncing starts at 08:00 on the previous day.
                var updated = DateTime.Now.AddDays(-1);
				updated = new DateTime(updated.Year, updated.Month, updated.Day, 8, 0, 0); // 第一行数据的小时。
                return updated;
            }
        }
    }
}
