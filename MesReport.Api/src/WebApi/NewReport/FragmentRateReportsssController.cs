/*
 * Builds a monthly report for one production line. It reads daily rows from the MES main database
 * using SQL text from ReportDal, and inserts a summary row after each calendar week's last day. It
 * then transposes the table so each daily or weekly row becomes a column and each measure becomes
 * a row, and returns that as JSON.
 */
using Apewer.AspNetBridge;
using NPOI.HSSF.Util;
using System;
using System.Data;
using System.Web;
using Warehouse.DAL.Report;
using One.MesReport;

namespace Warehouse.WebApi.NewReport
{
    public class FragmentRateReportsssController : ApiController
    {
        /// <summary>
        /// The method declares its own local DT, so this field is not the table the method reads.
        /// </summary>
        private FragmentRateReportDal DT = new FragmentRateReportDal();
        /// <summary>
        /// Weeks use CalendarWeekRule.FirstDay with Sunday as the first day, so week 1 runs from 1
        /// January to the first Saturday; when 1 January is a Wednesday, 4 January starts week 2.
        /// </summary>
        System.Globalization.GregorianCalendar gc = new System.Globalization.GregorianCalendar();
        SelvaNor.DAL.ReportDal report = new SelvaNor.DAL.ReportDal();
        // 碎片率日报表
        private static DbUtility dbhelp = new DbUtility(Dao.MesMain());

        // Its route, api/FragmentRateReport/FragmentRateReport, is served by FragmentRateReportController.
        [HttpPost]
        public IHttpActionResult FragmentRateReport(dynamic para)
        {
            string LodCode = para.FragmentRateReport; //产线
            string txtYear = para.Year; //年份
            string txtMonth = para.Month; //月份
            // Year and month are joined into a first-of-month date string, and DateTime.Parse
            // throws FormatException if either is missing or not numeric.
            DateTime datetest = DateTime.Parse(txtYear + "-" + txtMonth + "-" + "01");
            int ijWorkWeek = gc.GetWeekOfYear(datetest, System.Globalization.CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
            string dateTime1 = datetest.ToString();
            // The range passed to the SQL builder runs from the first of the month to the first of
            // the next month, both as culture-formatted ToString text.
            string dateTime2 = datetest.AddMonths(1).ToString();
            string itf = report.FragmentRateReportSql(dateTime1, dateTime2, LodCode);
            DataTable DT = dbhelp.ExecuteDataTable(itf, null);

            DataTable dtResult = new DataTable();

            #region 按周统计
            DataTable dtNew = DT.Copy();
            // dr is the running week summary; it uses dtNew's schema but enters dtNew only through
            // InsertAt, once its week closes or the data ends.
            DataRow dr = dtNew.NewRow();
            int insertCount = 0;
            int weekCount = 0;
            int tempWeek = ijWorkWeek;

            for (int i = 0; i < DT.Rows.Count; i++)
            {
                tempWeek = gc.GetWeekOfYear(DateTime.Parse(DT.Rows[i]["YYMMDD"].ToString()), System.Globalization.CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
                if (i == 0)
                {
                    weekCount = tempWeek;
                }

                if (weekCount == tempWeek)
                {
                    // Columns are handled by position, so the query must return at least 14 in
                    // this order: 1-3 and 8-11 are summed over the week, 4 and 6 keep the latest
                    // day's value, and 5, 7, 12 and 13 are per-thousand ratios of the running
                    // sums.
                    for (int k = 1; k < 14; k++)
                    {
                        double wVlue = 0;
                        dr[0] = "第" + tempWeek + "周";
                        // A new row's cells are DBNull, whose text is empty, so each week starts
                        // its sums from 0.
                        if (!string.IsNullOrEmpty(dr[k].ToString()))
                        {
                            wVlue = Convert.ToDouble(dr[k]);
                        }
                        if (k == 4 || k == 6) { wVlue = Convert.ToDouble(DT.Rows[i][k]); }
                        else if (k == 5)
                        {
                            // Because k rises from 1, dr[1] and dr[2] already include this day
                            // when the ratio is taken; sums of 5000 and 2 give 2 / 5000 * 1000 =
                            // 0.4.
                            wVlue = Convert.ToDouble(dr[2]) / Convert.ToDouble(dr[1]) * 1000;
                        }
                        else if (k == 7)
                        {
                            wVlue = Convert.ToDouble(dr[3]) / Convert.ToDouble(dr[1]) * 1000;
                        }
                        else if (k == 12)
                        {
                            // A week whose column 8 sum is 0 gets 0 here instead of a division.
                            if (Convert.ToDouble(dr[8]) == 0)
                            {
                                wVlue = 0;
                            }
                            else
                            {
                                wVlue = Convert.ToDouble(dr[9]) / Convert.ToDouble(dr[8]) * 1000;
                            }

                        }
                        else if (k == 13)
                        {
                            if (Convert.ToDouble(dr[10]) == 0)
                            {
                                wVlue = 0;
                            }
                            else
                            {
                                wVlue = Convert.ToDouble(dr[11]) / Convert.ToDouble(dr[10]) * 1000;
                            }

                        }else{
                            wVlue = wVlue + Convert.ToDouble(DT.Rows[i][k]);
                        }
                       
                        dr[k] = wVlue;
                    }
                    if (i == DT.Rows.Count - 1)
                    {
                        dtNew.Rows.InsertAt(dr, i + insertCount + 1);
                    }
                }
                else
                {
                    // When the week changes, the finished summary goes right after that week's
                    // last day: with rows 0-2 in week 10 and row 3 in week 11, insertCount becomes
                    // 1, the summary lands at index 3 and row 3 moves to index 4.
                    insertCount = insertCount + 1;
                    dtNew.Rows.InsertAt(dr, i - 1 + insertCount);
                    // The new summary is seeded from the current row using the same column rules
                    // as above.
                    dr = dtNew.NewRow();
                    weekCount = tempWeek;
                    for (int j = 1; j < 14; j++)
                    {
                        double wVlue = 0;
                        dr[0] = "第" + tempWeek + "周";
                        if (!string.IsNullOrEmpty(dr[j].ToString()))
                        {
                            wVlue = Convert.ToDouble(dr[j]);
                        }

                        if (j == 4 || j == 6) { wVlue = Convert.ToDouble(DT.Rows[i][j]); }
                        else if (j == 5)
                        {
                            wVlue = Convert.ToDouble(dr[2]) / Convert.ToDouble(dr[1]) * 1000;
                        }
                        else if (j == 7)
                        {
                            wVlue = Convert.ToDouble(dr[3]) / Convert.ToDouble(dr[1]) * 1000;
                        }
                        else if (j == 12)
                        {
                            wVlue = Convert.ToDouble(dr[8]) == 0 ? 0 : Convert.ToDouble(dr[9]) / Convert.ToDouble(dr[8]) * 1000;
                        }
                        else if (j == 13)
                        {
                            wVlue = Convert.ToDouble(dr[10]) == 0 ? 0 : Convert.ToDouble(dr[11]) / Convert.ToDouble(dr[10]) * 1000;
                        }
                        else
                        {
                            wVlue = wVlue + Convert.ToDouble(DT.Rows[i][j]);
                        }
                        dr[j] = wVlue;
                    }
                    if (i == DT.Rows.Count - 1)
                    {
                        // For the final row the summary is appended after it; in the example above
                        // i = 3 and insertCount = 1 give index 5, just after row 3's new position.
                        dtNew.Rows.InsertAt(dr, i + insertCount + 1);
                    }
                }
            }

            for (int m = 0; m < dtNew.Rows.Count; m++)
            {
                // DataColumnCollection.Add throws DuplicateNameException on a repeated name, so
                // every YYMMDD value and week label must be distinct.
                dtResult.Columns.Add(dtNew.Rows[m]["YYMMDD"].ToString());
            }
            // Transposes the table: result row k holds field k of every dtNew row, in dtNew's
            // order.
            for (int k = 0; k < 14; k++)
            {
                DataRow dr2 = dtResult.NewRow();
                for (int q = 0; q < dtNew.Rows.Count; q++)
                {
                    dr2[q] = dtNew.Rows[q][k];
                }
                dtResult.Rows.Add(dr2);
            }
            // Drops the field-0 row, leaving 13 measure rows; with no data there are no columns
            // and 13 empty rows are returned.
            dtResult.Rows.RemoveAt(0);

            #endregion
            return Json(dtResult);
        }
    }
}
