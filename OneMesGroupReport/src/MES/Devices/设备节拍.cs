/*
 * Builds the equipment beat report for one workstation. The static Query reads the station's
 * visits in a time window and uses LEAD to get the seconds from each visit to the next. It keeps
 * only gaps of at most 800 seconds and returns them as the series of a single Row.
 */
using One;
using One.Excel;
using System;
using System.Collections.Generic;
using Apewer;
using Apewer.Source;
using One.MesGroup.Poly;

namespace One.MesGroup.Report.MES.Devices
{
    [Template("设备节拍", "/report/mes/devices/beat")]
    public sealed class 设备节拍 : TemplateBase
    {
        public override string Execute() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Query(db, x.BeginTime.AsDateTime(), x.EndTime.AsDateTime(), x.Area, x.Line, x.WksId));

        public static Row[] Query(IDbClient mes_main, DateTime? begin, DateTime? end, string area, string line, string wksid)
        {
            if (mes_main == null)
                throw new ArgumentNullException(nameof(mes_main));

            // LEAD ordered by visit date gives each visit its gap to the next visit in the window.
            // Both time bounds are inclusive in this query.
            var sql = $@"SELECT 
                            wks_visit_date,
                            DATEDIFF(SECOND, wks_visit_date, LEAD(wks_visit_date) OVER (ORDER BY wks_visit_date)) AS seconds_diff
                        FROM mes_main.dbo.trace_workstation_visit a
                        WHERE a.wks_id = '{SqlText(wksid)}' 
                          AND a.wks_visit_date >= '{begin.Sql()}' 
                          AND a.wks_visit_date <= '{end.Sql()}' 
                        ORDER BY wks_visit_date;";

            // Exactly one Row is always returned; with no visits, its series is empty.
            Row[] rows = new Row[1];
            List<source> list = new List<source>();
            using (var x = mes_main.Query(sql))
            {
                // ThrowError.
                if (!x.Success) throw new SqlException(x, sql);

                var count = x.Rows;
                for (int i = 0; i < count; i++)
                {
                    var data = new source();
                    var t = x.Text(i, "wks_visit_date");
                    // The visit time is reparsed and written as yyyy-MM-dd HH:mm:ss.
                    data.wks_visit_date = DateTime.Parse(t).ToString("yyyy-MM-dd HH:mm:ss");
                    data.seconds_diff = x.Text(i,"seconds_diff");
                    // A gap is kept only when it parses as a whole number of seconds and is at
                    // most 800, so of gaps of 30 and 1200 seconds only the 30 is kept.
                    if (long.TryParse(data.seconds_diff, out long result) && result <= 800)
                    {
                        list.Add(data);
                    }
                }    
                Row row = new Row();
                row.series = list;
                rows[0] = row;
            }
            return rows;
        }

        /// <summary>
        /// Doubles single quotes so the workstation id fits inside the quoted literal; null stays
        /// null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        [Serializable]
        public sealed class Row
        {
            [Caption("生产基地")]
            public string FactoryAlias { get; set; }
            [Caption("数据")]
            public List<source> series { get; set; }
        }
        /// <summary>
        /// One chart point: a visit time and its gap in seconds to the next visit.
        /// </summary>
        public sealed class source
        {
            public string wks_visit_date { get; set; }
            public string seconds_diff { get; set; }
        }
        [Serializable]
        public sealed class Condition
        {
            public string Profile { get; set; }
            public string BeginTime { get; set; }
            public string EndTime { get; set; }
            public string Area { get; set; }
            public string Line { get; set; }
            public string WksId { get; set; }
        }
    }
}
