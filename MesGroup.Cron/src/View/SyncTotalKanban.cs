/*
 * Each hour, this code builds per-day pallet totals for every factory whose poly database has a
 * source. It then adds a combined series that sums all factories by day. The list of FactoryData
 * is turned into text and handed to the view Service's SyncDataToLocal under the run's year,
 * month, day and hour. DbResult carries one day's totals and derives its date text from the day
 * index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;
using Apewer.Web;
using One;
using One.MesGroup.Poly;
using Logger = Apewer.Logger;

namespace One.MesGroup.Cron.View
{
    [Cron(CronCycle.Hourly, 0)]
    public class 生产管理看板
    {
        public 生产管理看板()
        {
            using (var poly = new Service())
            {
                SyncFactoryData(poly);
            }

        }

        public void SyncFactoryData(Service poly)
        {
            DateTime date = DateTime.Now;

            var factorys = poly.ListFactory();
            var lst = new List<FactoryData>();
            var lstResult = new List<DbResult>();

            foreach (var v in factorys)
            {
                var source = poly.GetSource(v.PolyDB);
                if (!source) continue;
                // The alias is quoted by doubling single quotes. Days come from subtracting
                // 28,800,000 ms (eight hours) and integer-dividing by 86,400,000 ms (one day). For
                // example, end_stamp 115,200,000 gives day 1.
                var sql = @"select  (end_stamp-28800000)/86400000  days
 ,'" + (v.Alias ?? "").Replace("'", "''") + @"' factoryname
,sum(p.qty) counts
,SUM(p.qty*p.power_grade) powercount
from pallet p  group by (end_stamp-28800000)/86400000 ORDER BY (end_stamp-28800000)/86400000";
                using (var dbClient = source.Connect())
                {
                    using (var query = dbClient.Query(sql, null))
                    {
                        var farr = query.Fill<DbResult>().ToList();
                        var fdata = new FactoryData();
                        // The SQL gets an empty string for a null alias, but this field keeps the
                        // raw Alias, which may be null.
                        fdata.factoryName = v.Alias;
                        fdata.list = farr;
                        lst.Add(fdata);
                        lstResult.AddRange(farr);
                    }
                }
            }
            // Adds counts and powercount for the same day across all factories under one fixed
            // name, ordered by day. It is appended as the last FactoryData.
            var arr = lstResult.GroupBy(l => new { l.days }).Select(grop => new DbResult
            {
                days = grop.Key.days,
                factoryname = "英利发展",
                counts = grop.Sum(s => s.counts),
                powercount = grop.Sum(s => s.powercount),
            }).OrderBy(x => x.days).ToList();
            var finallyValue = new FactoryData();
            finallyValue.factoryName = "英利发展";
            finallyValue.list = arr;
            lst.Add(finallyValue);

            using (var sync = new One.MesGroup.View.Service())
            {
                string json = lst.From().ToString();
                sync.SyncDataToLocal(json.Bytes(), "-", "生产管理看板", date.Year, date.Month, date.Day, date.Hour);
            }
        }

    }
    [Serializable]
    public class DbResult
    {
        public long days { get; set; }
        /// <summary>
        /// Adds days to the origin returned by ClockUtility.NewOrigin in local time and formats the
        /// result with Lucid; it is read-only and recomputed on each access.
        /// </summary>
        public string date { get => ClockUtility.NewOrigin(DateTimeKind.Local).AddDays(days).Lucid(true, false, true, true); }
        public string factoryname { get; set; }
        public long counts { get; set; }
        public long powercount { get; set; }
    }

    [Serializable]
    public class FactoryData
    {
        public string factoryName { get; set; }
        public List<DbResult> list { get; set; }

        public FactoryData()
        {
            this.list = new List<DbResult>();
        }

    }
}
