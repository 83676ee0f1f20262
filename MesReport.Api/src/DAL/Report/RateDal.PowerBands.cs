/*
 * Builds and runs a SQL summary of one month's rows from the ctm_count table, filtered by the
 * optional workshop, crystal, cell count and work type values and grouped by cell power and
 * efficiency. Each 5-unit power band between floorNum and ceilNum becomes a summed column, and its
 * label is appended to the caller's list. Each returned row then gets two percentage strings
 * computed from its summed values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.Report
{
    public partial class RateDal
    {
        /// <summary>
        /// 功率分段
        /// </summary>
        /// <param name="workshop"></param>
        /// <param name="time"></param>
        /// <param name="crystal"></param>
        /// <param name="plateType"></param>
        /// <param name="manufactor"></param>
        /// <param name="orderType"></param>
        /// <param name="floorNum"></param>
        /// <param name="ceilNum"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public List<dynamic> GetCTMData(string workshop, DateTime time, string crystal, string plateType, string manufactor, string orderType, int floorNum, int ceilNum, ref List<string> list)
        {
            string column = "cell_power,cell_efficiency,sum(CAST(theoretical_power as FLOAT))/count(1)  theoretical_power,sum( CAST(test_average_power as FLOAT))/count(1) test_average_power, sum(cast(quantity as bigint )) quantity ";
            if (!string.IsNullOrEmpty(manufactor))
            {
                column += ",manufactor";
            }
            // Bands step by 5 from floorNum until reaching ceilNum, so 300 to 310 yields columns
            // _300_305 and _305_310 with labels "300-305" and "305-310". A range that is not a
            // multiple of 5 ends past ceilNum, as in 300 to 312, whose last band is 310-315.
            while (floorNum < ceilNum)
            {
                int newFloor = floorNum + 5;
                string a = "_" + floorNum + "_" + newFloor;
                list.Add(floorNum + "-" + newFloor);
                floorNum = newFloor;
                column = column + ",sum(" + a + ") " + a;
            }
            // The window starts on the first day of the month of time and ends before the first
            // day of the next month.
            string strSql = "select " + column + " from ( select * from mes_report.[dbo].[ctm_count] where statistics_time >='" + time.ToString("yyyy-MM-01 00:00:00") + "' and statistics_time <'" +
                  time.AddMonths(1).ToString("yyyy-MM-01 00:00:00") + "' ";
            if (!string.IsNullOrEmpty(workshop))
            {
                strSql += " and work_shop ='" + workshop.Replace("'", "''") + "' ";
            }
            if (!string.IsNullOrEmpty(crystal))
            {
                strSql += " and crystal_type='" + crystal.Replace("'", "''") + "'  ";
            }
            if (!string.IsNullOrEmpty(plateType))
            {
                strSql += "  and cell_num ='" + plateType.Replace("'", "''") + "' ";
            }
            if (!string.IsNullOrEmpty(orderType))
            {
                strSql += "  and work_type='" + orderType.Replace("'", "''") + "' ";
            }
            strSql += " ) a  group by cell_power,cell_efficiency,theoretical_power ";
            // Keeps the grouping consistent with the manufactor column added above.
            if (!string.IsNullOrEmpty(manufactor))
            {
                strSql += ",manufactor";
            }
            using (var db = new mesModel())
            {
                IEnumerable<dynamic> items = db.DynamicListFromSql(strSql, null);
                List<dynamic> result = items.ToList<dynamic>();
                for (int i = 0; i < result.Count; i++)
                {
                    dynamic item = result[i];
                    double total = 0;
                    //累计各分段数量
                    foreach (var dic in item)
                    {
                        string key = dic.Key.ToString();
                        // Only band columns match: "_300_305" splits into "", "300" and "305".
                        if (key.Split('_').Length == 3 && key.StartsWith("_"))
                        {
                            int maxPower = Convert.ToInt32(dic.Value);
                            total += maxPower;
                        }
                    }
                    // Band counts over quantity, such as 45 over 50 giving "90.00%". Blank when
                    // quantity is zero.
                    item.weightPercent = (item.quantity != 0) ? ((total * 100 / item.quantity).ToString("f2") + '%') : "";
                    // Measured average power as a share of theoretical power, blank when
                    // theoretical power is zero.
                    item.ctmAverage = (item.theoretical_power != 0) ? ((item.test_average_power * 100d / item.theoretical_power).ToString("f2") + '%') : "";
                }
                return result;
            }
        }
    }
}
