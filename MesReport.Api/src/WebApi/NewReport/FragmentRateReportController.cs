/*
 * Builds a monthly fragment-rate table for one workshop and returns it as JSON from a POST
 * endpoint. It queries the daily rows for the month, then walks them in order and keeps one
 * accumulator row per calendar week. When the week changes, or the last row is reached, the
 * accumulated summary row is inserted into a copy of the daily table just after that week's rows.
 * The combined table is then transposed, so each daily or weekly row becomes a column and each of
 * fields 1 to 13 becomes a row.
 */
using System;
using System.Data;
using One.MesReport;

namespace Warehouse.WebApi.NewReport
{
    /// <summary>
    /// 破片率统计报表
    /// </summary>
    public class FragmentRateReportController : Apewer.AspNetBridge.ApiController
    {
        /// <summary>
        /// Shared by the week-number calls below; week 1 begins on the first day of the year under
        /// the FirstDay rule.
        /// </summary>
        private System.Globalization.GregorianCalendar gc = new System.Globalization.GregorianCalendar();
        private SelvaNor.DAL.ReportDal report = new SelvaNor.DAL.ReportDal();

        [Apewer.AspNetBridge.Route("api/FragmentRateReport/FragmentRateReport"), Apewer.AspNetBridge.HttpPost]
        public Apewer.AspNetBridge.IHttpActionResult FragmentRateReport(dynamic para)
        {
            string workshop = para.workshop;
            string year = para.year;
            string month = para.month;
            // The year and month strings are joined into a date, so an unparsable pair makes
            // DateTime.Parse throw FormatException before any query runs.
            DateTime dt = DateTime.Parse(year + "-" + month + "-01");
            int currentWeekOfYear = gc.GetWeekOfYear(dt, System.Globalization.CalendarWeekRule.FirstDay, DayOfWeek.Saturday);
            string startForm = dt.ToString();
            // The range covers the month from its first day up to the first day of the next month,
            // passed as culture-formatted strings.
            string endForm = dt.AddMonths(1).ToString();
            // The grouping below assumes rows come back sorted by datetimes, so each week's rows
            // are contiguous, and that fields 1 to 13 are numeric.
            DataTable dt_original = dbhelp.ExecuteDataTable(report.FragmentRateReportSql(startForm, endForm, workshop), null);
            DataTable sheet = new DataTable();//转置後展示在界面上的表
            // The copy keeps every daily row, and weekly summary rows are inserted between them,
            // so indices shift as rows are added.
            DataTable dt_weeklist = dt_original.Copy();
            // The accumulator is created from dt_weeklist so it has the same columns, and it stays
            // detached until inserted.
            DataRow insterrow = dt_weeklist.NewRow();
            // j counts the summary rows inserted so far and offsets insert positions; k holds the
            // week number of the row being accumulated.
            int j = 0;
            int k = 0;
            int i = currentWeekOfYear;
            for (int row = 0; row < dt_original.Rows.Count; row++)
            {
                //先判断是否是同一周,如果是同一周，则直接叠加；如果跨周了，则添加新的一周数据
                i = gc.GetWeekOfYear(Convert.ToDateTime(dt_original.Rows[row]["datetimes"].ToString()), System.Globalization.CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
                // The first row has no previous week, so it opens the first group.
                if (row == 0)
                {
                    k = i;
                }
                if (k == i)
                {
                    //叠加
                    for (int col = 1; col < 14; col++)
                    {
                        double doublevalue = 0;
                        insterrow[0] = "第" + i.ToString() + "周";
                        // A fresh row holds DBNull, whose ToString is empty, so the running value
                        // starts at 0.
                        if (!string.IsNullOrEmpty(insterrow[col].ToString()))
                        {
                            doublevalue = Convert.ToDouble(insterrow[col]);
                        }
                        if (col == 4 || col == 6)//抛光時间 研磨时间 不需要叠加
                        {
                            // These columns keep the latest day's value instead of a sum.
                            doublevalue = Convert.ToDouble(dt_original.Rows[row][col]);
                        }
                        else if (col == 5)//计算每条線新机研磨/新机合格数
                        {
                            // For example, col 1 summing to 500 and col 2 to 3 gives 3 / 500 *
                            // 1000 = 6.
                            doublevalue = Convert.ToDouble(insterrow[2]) / Convert.ToDouble(insterrow[1]) * 1000;
                        }
                        else if (col == 7)//计算每条線旧机研磨/旧机合格数
                        {
                            doublevalue = Convert.ToDouble(insterrow[3]) / Convert.ToDouble(insterrow[1]) * 1000;
                        }
                        else if (col == 12)
                        {
                            // A zero denominator yields 0 instead of a division.
                            if (Convert.ToDouble(insterrow[8]) == 0)
                            {
                                doublevalue = 0;
                            }
                            else
                            {
                                doublevalue = Convert.ToDouble(insterrow[9]) / Convert.ToDouble(insterrow[8]) * 1000;
                            }

                        }
                        else if (col == 13)
                        {
                            if (Convert.ToDouble(insterrow[10]) == 0)
                            {
                                doublevalue = 0;
                            }
                            else
                            {
                                doublevalue = Convert.ToDouble(insterrow[11]) / Convert.ToDouble(insterrow[10]) * 1000;
                            }

                        }
                        else
                        {
                            doublevalue = doublevalue + Convert.ToDouble(dt_original.Rows[row][col]);
                        }

                        insterrow[col] = doublevalue;
                    }
                    //如果已经是最后一行了，直接将叠加後的数据新增到表格中去
                    if (row == dt_original.Rows.Count - 1)
                    {

                        // Places the final week after every daily row and earlier summary row.
                        dt_weeklist.Rows.InsertAt(insterrow, row + j + 1);
                    }

                }
                else
                {
                    //新增
                    j++;
                    // Trace: rows 0–2 in week A, row 3 in week B gives j = 1 and index 3, right
                    // after the third daily row.
                    dt_weeklist.Rows.InsertAt(insterrow, row - 1 + j);
                    // A new accumulator starts for week i.
                    insterrow = dt_weeklist.NewRow();
                    k = i;
                    for (int col = 1; col < 14; col++)
                    {
                        double doublevalue = 0;
                        insterrow[0] = "第" + i.ToString() + "周";
                        // Because the row is new, this check always yields 0, so the stored values
                        // come from the current daily row alone.
                        if (!string.IsNullOrEmpty(insterrow[col].ToString()))
                        {
                            doublevalue = Convert.ToDouble(insterrow[col]);
                        }
                        if (col == 4 || col == 6)//抛光時间 研磨时间 不需要叠加
                        {
                            doublevalue = Convert.ToDouble(dt_original.Rows[row][col]);
                        }
                        else if (col == 5)//计算每条線新机研磨/新机合格数
                        {
                            doublevalue = Convert.ToDouble(insterrow[2]) / Convert.ToDouble(insterrow[1]) * 1000;
                        }
                        else if (col == 7)//计算每条線旧机研磨/旧机合格数
                        {
                            doublevalue = Convert.ToDouble(insterrow[3]) / Convert.ToDouble(insterrow[1]) * 1000;
                        }
                        else if (col == 12)
                        {
                            if (Convert.ToDouble(insterrow[8]) == 0)
                            {
                                doublevalue = 0;
                            }
                            else
                            {
                                doublevalue = Convert.ToDouble(insterrow[9]) / Convert.ToDouble(insterrow[8]) * 1000;
                            }

                        }
                        else if (col == 13)
                        {
                            if (Convert.ToDouble(insterrow[10]) == 0)
                            {
                                doublevalue = 0;
                            }
                            else
                            {
                                doublevalue = Convert.ToDouble(insterrow[11]) / Convert.ToDouble(insterrow[10]) * 1000;
                            }

                        }
                        else
                        {
                            doublevalue = doublevalue + Convert.ToDouble(dt_original.Rows[row][col]);
                        }

                        insterrow[col] = doublevalue;

                    }
                    //如果已经是最后一行了，直接将新一周的数据新增到表格中去
                    if (row == dt_original.Rows.Count - 1)
                    {
                        dt_weeklist.Rows.InsertAt(insterrow, row + j + 1);
                    }

                }

            }
            ///转置数据
            for (int j1 = 0; j1 < dt_weeklist.Rows.Count; j1++)
            {
                // Each dailyow or summary row becomes a column named by its YYMMDD value; a
                // repeated name would make Columns.Add throw.
                sheet.Columns.Add(dt_weeklist.Rows[j1]["YYMMDD"].ToString());
            }
            // Fields 0 to 13 each become one row across all columns.
            for (int j1 = 0; j1 < 14; j1++)
            {
                DataRow linerow = sheet.NewRow();
                for (int k1 = 0; k1 < dt_weeklist.Rows.Count; k1++)
                {
                    linerow[k1] = dt_weeklist.Rows[k1][j1];
                }
                sheet.Rows.Add(linerow);

            }
            // Row 0 repeats field 0 of each source row, so it is dropped, leaving the 13 measure
            // rows.
            sheet.Rows.RemoveAt(0);
            return Json(sheet);
        }

        /// <summary>
        /// Static, so one helper instance is shared by every request to this controller.
        /// </summary>
        private static DbUtility dbhelp = new DbUtility(Dao.MesMain());

    }

}
