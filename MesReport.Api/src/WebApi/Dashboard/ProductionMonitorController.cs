/*
 * Serves two dashboard series covering the last seven days, one Output per day: GetCTM counts
 * distinct module serials per day, and GetOutputRate gives a P100-over-M15 yield rate. GetWeekStr
 * supplies the day boundaries, and each loop pass queries the half-open range [time[i], time[i+1])
 * through a single MesMain DAO. SqlText quotes the optional area and process filters that are
 * spliced into the SQL. A failed query throws One.SqlException and ends the whole series.
 */
using Apewer.AspNetBridge;
using One;
using One.MesMain;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using One.MesReport;

namespace Warehouse.WebApi.Dashboard
{
    public class ProductionMonitorController : BaseController
    {
        private DateTime now = DateTime.Now;

        #region 接口
        #region 产品不良产能
        /// <summary>
        /// Date is MM-dd and Number is a count as text; Rate is a percentage with two decimals and
        /// stays null in GetCTM.
        /// </summary>
        public class Output
        {
            public string Date { get; set; }
            public string Rate { get; set; }
            public string Number { get; set; }
        }
        #endregion

        /// <summary>
        /// 计划产量
        /// </summary>
        /// <param name="areaCode"></param>
        /// <param name="processCode"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/board/GetYieldXH")]
        public IHttpActionResult GetCTM(string areaCode, string processCode)
        {
            // Each non-empty filter adds an AND on the joined config_workstation row; when one is
            // given, visits with no matching workstation drop out, because b.area_code or
            // b.process_code is then null.
            var where = "";
            if (!string.IsNullOrEmpty(areaCode))
            {
                where += " and b.area_code = " + SqlText(areaCode);
            }
            if (!string.IsNullOrEmpty(processCode))
            {
                where += " and b.process_code = " + SqlText(processCode);
            }

            var list = new List<Output>();
            using (var dao = Dao.MesMain())
            {
                var time = GetWeekStr();
                // GetWeekStr returns eight boundaries, so this loop runs seven times, once per
                // calendar day ending today.
                for (int i = 0; i < time.Count - 1; i++)
                {
                    // Grouping by serial_nbr leaves one row per distinct module visited that day,
                    // so the row count is the figure reported, not the Max column.
                    var sql = $@"SELECT a.serial_nbr,Max(a.wks_visit_date) 
                        FROM mes_main.dbo.trace_workstation_visit a
                        LEFT JOIN mes_main.dbo.config_workstation b on a.wks_id = b.wks_id
                        WHERE a.wks_visit_date >= '{time[i]}'
                        and a.wks_visit_date < '{time[i + 1]}'
                        {where}
                        GROUP BY a.serial_nbr";
                    var query = dao.Query(sql);
                    if (!query.Success) throw new One.SqlException(query, null);
                    var count = query.Rows;
                    var output = new Output();
                    output.Date = DateTime.ParseExact(time[i], "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture).ToString("MM-dd");
                    output.Number = count.ToString();
                    list.Add(output);
                }
            }
            return Success(list);
        }

        /// <summary>
        /// 产出良率
        /// </summary>
        /// <param name="areaCode"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/board/GetOutputRateXH")]
        public IHttpActionResult GetOutputRate(string areaCode)
        {
            var where = "";
            if (!string.IsNullOrEmpty(areaCode))
            {
                where += " and b.area_code = " + SqlText(areaCode);
            }

            var list = new List<Output>();
            using (var dao = Dao.MesMain())
            {
                var time = GetWeekStr();
                for (int i = 0; i < time.Count - 1; i++)
                {
                    var sql = $@"SELECT a.serial_nbr,Max(a.wks_visit_date) 
                        FROM mes_main.dbo.trace_workstation_visit a
                        LEFT JOIN mes_main.dbo.config_workstation b on a.wks_id = b.wks_id
                        WHERE a.ProcessCode = 'M15'
                        and a.wks_visit_date >= '{time[i]}'
                        and a.wks_visit_date < '{time[i + 1]}'
                        {where}
                        GROUP BY a.serial_nbr";
                    var query = dao.Query(sql);
                    if (!query.Success) throw new One.SqlException(query, null);
                    var inputcount = query.Rows;
                    // Same query as above but for process P100; its distinct serials are the day's
                    // output.
                    var sql2 = $@"SELECT a.serial_nbr,Max(a.wks_visit_date) 
                        FROM mes_main.dbo.trace_workstation_visit a
                        LEFT JOIN mes_main.dbo.config_workstation b on a.wks_id = b.wks_id
                        WHERE a.ProcessCode = 'P100'
                        and a.wks_visit_date >= '{time[i]}'
                        and a.wks_visit_date < '{time[i + 1]}'
                        {where}
                        GROUP BY a.serial_nbr";
                    var query2 = dao.Query(sql2);
                    if (!query2.Success) throw new One.SqlException(query2, null);
                    var outputcount = query2.Rows;
                    var output = new Output();
                    output.Date = DateTime.ParseExact(time[i], "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture).ToString("MM-dd");
                    // Zero input gives 0 instead of dividing by zero; otherwise 45 out of 50 gives
                    // 90, shown as 90.00, while 55 out of 50 gives 110 and is capped to 100.00.
                    var rate = inputcount == 0 ? 0 : ((double)outputcount / (double)inputcount * 100);
                    output.Rate = Math.Min(rate, 100).ToString("F2");
                    output.Number = outputcount.ToString();
                    list.Add(output);
                }
            }
            return Success(list);
        }
        #endregion

        /// <summary>
        /// Builds today and the six days before it, reverses them into ascending order, then
        /// appends tomorrow as the exclusive end; index 0 is six days ago, index 6 is today and
        /// index 7 is tomorrow, all based on the local DateTime.Today.
        /// </summary>
        public List<string> GetWeekStr()
        {
            var currDate = DateTime.Today;
            var list = new List<string>();
            list.Add(currDate.ToString("yyyy-MM-dd"));
            for (int i = 1; i <= 6; i++)
            {
                var time = currDate.AddDays(-i);
                list.Add(time.ToString("yyyy-MM-dd"));
            }
            list.Reverse();
            list.Add(currDate.AddDays(1).ToString("yyyy-MM-dd"));
            return list;
        }

        private static string SqlText(string value)
        {
            // Wraps the value in single quotes and doubles any quote inside, so a'b becomes
            // 'a''b'; a null value would throw, which both callers avoid by checking IsNullOrEmpty
            // first.
            return "'" + value.Replace("'", "''") + "'";
        }
    }
}
