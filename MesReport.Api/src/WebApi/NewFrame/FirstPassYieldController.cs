/*
 * Builds a monthly first-pass-yield report for one workshop and returns it as JSON with one row
 * per metric and one column per day or summary. FirstPassYield parses the requested month, finds
 * that month's Mondays, and runs the SQL built by ReportDal through the shared DbUtility. It
 * copies the daily rows in order. After the day that ends a Monday-started week it inserts a
 * weekly total, and after the last day it inserts a month total. The result is then turned
 * sideways so that the day, week and month labels become column names.
 */
using System;
using System.Collections.Generic;

using System.Web;
using System.Data;
using Newtonsoft.Json;

using Apewer.AspNetBridge;
using Apewer.Web;

using One;
using One.MesReport;
using SelvaNor.DAL;
using System.Threading;

namespace Warehouse.WebApi.NewFrame
{
    public class FirstPassYieldController : Apewer.AspNetBridge.ApiController
    {
        /// <summary>
        /// Static, so every controller instance and request shares this one helper over the
        /// Dao.MesMain() connection; it only runs SQL text produced by ReportDal.
        /// </summary>
        private static DbUtility dbhelp = new DbUtility(Dao.MesMain());
        private ReportDal report = new ReportDal();
        /// <summary>
        /// Adds the integer values of the price column from the second row and the first row. The
        /// table needs at least two rows, or the row indexer throws.
        /// </summary>
        public int Asdfsf(DataTable  dt)
        {
            
            return Convert.ToInt32(dt.Rows[1]["price"].ToString()) + Convert.ToInt32(dt.Rows[0]["price"].ToString());
        }

        [Route("api/FirstPassYield/FirstPassYield")]
        [HttpPost]
        public IHttpActionResult FirstPassYield(dynamic para)
        {

            string workshop = para.workshop;
            string time = para.time;

            // The time value needs a four-digit year at positions 0-3 and a two-digit month at
            // positions 5-6, as in yyyy-MM. A shorter string makes Substring throw, and non-digits
            // make int.Parse throw.
            int year = int.Parse(time.Substring(0, 4));
            int month = int.Parse(time.Substring(5, 2));

            // Throws if the parsed month is outside 1-12.
            DateTime startTime = new DateTime(year, month, 1);
            DateTime newDay;
            List<dynamic> daylist = new List<dynamic>();
            // Thirty-two passes are more than any month needs; the break stops at the first day of
            // the following month.
            for (int i = 0; i < 32; i++)
            {
                newDay = startTime.AddDays(i);
                if (newDay.Month != month)
                {
                    break;
                }

                // DayOfWeek.Monday has the value 1. Mondays are stored as yyyy/MM/dd text so they
                // can be compared with the string form of the datetimes column; the slash becomes
                // the current culture's date separator.
                if (((int)DateTime.Parse(newDay.ToString()).DayOfWeek).ToString() == "1")//Monday
                {
                    daylist.Add(newDay.ToString("yyyy/MM/dd"));
                }
            }

            // The later code treats row n as day n+1 of the month and reads each metric by column
            // ordinal. It therefore expects one row per day in date order, with datetimes first
            // and the eight metrics in the order copied below.
            DataTable dt = dbhelp.ExecuteDataTable(report.FirstPassYieldSql(workshop, time));
            List<int> datelist = new List<int>();
            // Collects the row index of every row whose datetimes text equals a Monday string.
            // datelist[k] is the row of the (k+1)th Monday only when every Monday finds a match.
            foreach (DataRow row in dt.Rows)
            {
                string datatimes = row["datetimes"].ToString();
                if (daylist.Exists(x => x == datatimes))
                {
                    datelist.Add(dt.Rows.IndexOf(row));
                }
            }

            // Uses the calendar of the current UI culture, so the day count follows the thread's
            // culture settings.
            int numberOfDays = System.Threading.Thread.CurrentThread.CurrentUICulture.Calendar.GetDaysInMonth(year, month);
            // Copy followed by Clear keeps the column schema and drops the rows, so
            // datapass.NewRow yields rows with dt's columns.
            DataTable datapass = dt.Copy();
            datapass.Clear();
            // Counts day rows plus one per Monday. For 30 days and 4 Mondays this gives 34: 30 day
            // rows, three week rows and one month row when each of the first three Mondays has its
            // next Monday in the month.
            int monthdays = numberOfDays + daylist.Count;
            for (int month1 = 0; month1 < numberOfDays; month1++)
            {
                // Declared inside the loop, so each day iteration starts every total at zero.
                int allelqty = 0;
                int elq2qty = 0;
                int allfqcqty = 0;
                int q0fqcqty = 0;
                int q2fqcqty = 0;
                int q3fqcqty = 0;
                double firstpass = 0;
                double productpass = 0;
                DataRow myrow = datapass.NewRow();
                myrow["datetimes"] = dt.Rows[month1]["datetimes"];
                myrow["allelqty"] = dt.Rows[month1]["allelqty"];
                myrow["elq2qty"] = dt.Rows[month1]["elq2qty"];
                myrow["allfqcqty"] = dt.Rows[month1]["allfqcqty"];
                myrow["q0fqcqty"] = dt.Rows[month1]["q0fqcqty"];
                myrow["q2fqcqty"] = dt.Rows[month1]["q2fqcqty"];
                myrow["q3fqcqty"] = dt.Rows[month1]["q3fqcqty"];
                myrow["firstpass"] = dt.Rows[month1]["firstpass"];
                myrow["productpass"] = dt.Rows[month1]["productpass"];
                datapass.Rows.Add(myrow);
                // Fires when the next row is the second Monday, meaning the current row closes the
                // first week. For example, with Mondays at rows 2 and 9, at month1 = 8 it sums
                // rows 2-8 and adds the week row right after row 8. The AddDays(7) check skips a
                // week that would run past the month's end.
                if (datelist.Count >= 2)
                {
                    if (month1 + 1 == datelist[1] && DateTime.Parse(daylist[0].ToString()).AddDays(7).Month == month)
                    {
                        for (int month2 = datelist[0]; month2 < datelist[0] + 7; month2++)
                        {
                            allelqty += Convert.ToInt32(dt.Rows[month2]["allelqty"].ToString());
                            elq2qty += Convert.ToInt32(dt.Rows[month2]["elq2qty"].ToString());
                            allfqcqty += Convert.ToInt32(dt.Rows[month2]["allfqcqty"].ToString());
                            q0fqcqty += Convert.ToInt32(dt.Rows[month2]["q0fqcqty"].ToString());
                            q2fqcqty += Convert.ToInt32(dt.Rows[month2]["q2fqcqty"].ToString());
                            q3fqcqty += Convert.ToInt32(dt.Rows[month2]["q3fqcqty"].ToString());
                            firstpass += Convert.ToDouble(dt.Rows[month2]["firstpass"].ToString());
                            productpass += Convert.ToDouble(dt.Rows[month2]["productpass"].ToString());
                        }
                        DataRow firstWeek = datapass.NewRow();
                        firstWeek["datetimes"] = "第一周"; ;
                        firstWeek["allelqty"] = allelqty;
                        firstWeek["elq2qty"] = elq2qty;
                        firstWeek["allfqcqty"] = allfqcqty;
                        firstWeek["q0fqcqty"] = q0fqcqty;
                        firstWeek["q2fqcqty"] = q2fqcqty;
                        firstWeek["q3fqcqty"] = q3fqcqty;
                        // Yields are averaged over seven days, rounded to two decimals and stored
                        // as text. For example, a firstpass sum of 665.7 gives 95.1.
                        firstWeek["firstpass"] = (Math.Round(firstpass / 7, 2)).ToString();
                        firstWeek["productpass"] = (Math.Round(productpass / 7, 2)).ToString();
                        datapass.Rows.Add(firstWeek);
                    }                 
                }
                if (datelist.Count >= 3)
                {
                    // Same pattern for the second week: it starts at the second Monday's row and
                    // is inserted before the third Monday.
                    if (month1 + 1 == datelist[2] && DateTime.Parse(daylist[1].ToString()).AddDays(7).Month == month)
                    {
                        for (int month3 = datelist[1]; month3 < (datelist[1] + 7); month3++)
                        {
                            allelqty += Convert.ToInt32(dt.Rows[month3]["allelqty"].ToString());
                            elq2qty += Convert.ToInt32(dt.Rows[month3]["elq2qty"].ToString());
                            allfqcqty += Convert.ToInt32(dt.Rows[month3]["allfqcqty"].ToString());
                            q0fqcqty += Convert.ToInt32(dt.Rows[month3]["q0fqcqty"].ToString());
                            q2fqcqty += Convert.ToInt32(dt.Rows[month3]["q2fqcqty"].ToString());
                            q3fqcqty += Convert.ToInt32(dt.Rows[month3]["q3fqcqty"].ToString());
                            firstpass += Convert.ToDouble(dt.Rows[month3]["firstpass"].ToString());
                            productpass += Convert.ToDouble(dt.Rows[month3]["productpass"].ToString());
                        }
                        DataRow secondWeek = datapass.NewRow();
                        secondWeek["datetimes"] = "第二周"; ;
                        secondWeek["allelqty"] = allelqty;
                        secondWeek["elq2qty"] = elq2qty;
                        secondWeek["allfqcqty"] = allfqcqty;
                        secondWeek["q0fqcqty"] = q0fqcqty;
                        secondWeek["q2fqcqty"] = q2fqcqty;
                        secondWeek["q3fqcqty"] = q3fqcqty;
                        secondWeek["firstpass"] = (Math.Round(firstpass / 7, 2)).ToString();
                        secondWeek["productpass"] = (Math.Round(productpass / 7, 2)).ToString();
                        datapass.Rows.Add(secondWeek);
                    }    
                }
                if (datelist.Count >= 4)
                {
                    // Third week: it sums seven rows from the third Monday and is inserted before
                    // the fourth Monday.
                    if (month1 + 1 == datelist[3] && DateTime.Parse(daylist[2].ToString()).AddDays(7).Month == month)
                    {
                        for (int month4 = datelist[2]; month4 < (datelist[2] + 7); month4++)
                        {
                            allelqty += Convert.ToInt32(dt.Rows[month4]["allelqty"].ToString());
                            elq2qty += Convert.ToInt32(dt.Rows[month4]["elq2qty"].ToString());
                            allfqcqty += Convert.ToInt32(dt.Rows[month4]["allfqcqty"].ToString());
                            q0fqcqty += Convert.ToInt32(dt.Rows[month4]["q0fqcqty"].ToString());
                            q2fqcqty += Convert.ToInt32(dt.Rows[month4]["q2fqcqty"].ToString());
                            q3fqcqty += Convert.ToInt32(dt.Rows[month4]["q3fqcqty"].ToString());
                            firstpass += Convert.ToDouble(dt.Rows[month4]["firstpass"].ToString());
                            productpass += Convert.ToDouble(dt.Rows[month4]["productpass"].ToString());
                        }
                        DataRow thirdritWeek = datapass.NewRow();
                        thirdritWeek["datetimes"] = "第三周";
                        thirdritWeek["allelqty"] = allelqty;
                        thirdritWeek["elq2qty"] = elq2qty;
                        thirdritWeek["allfqcqty"] = allfqcqty;
                        thirdritWeek["q0fqcqty"] = q0fqcqty;
                        thirdritWeek["q2fqcqty"] = q2fqcqty;
                        thirdritWeek["q3fqcqty"] = q3fqcqty;
                        thirdritWeek["firstpass"] = (Math.Round(firstpass / 7, 2)).ToString();
                        thirdritWeek["productpass"] = (Math.Round(productpass / 7, 2)).ToString();
                        datapass.Rows.Add(thirdritWeek);
                    } 
                }
                if (datelist.Count >= 5)
                {
                    // Fourth week: it needs a fifth Monday in the month, so it appears only in
                    // months with five Mondays.
                    if (month1 + 1 == datelist[4] && DateTime.Parse(daylist[3].ToString()).AddDays(7).Month == month)
                    {
                        for (int month5 = datelist[3]; month5 < (datelist[3] + 7); month5++)
                        {
                            allelqty += Convert.ToInt32(dt.Rows[month5]["allelqty"].ToString());
                            elq2qty += Convert.ToInt32(dt.Rows[month5]["elq2qty"].ToString());
                            allfqcqty += Convert.ToInt32(dt.Rows[month5]["allfqcqty"].ToString());
                            q0fqcqty += Convert.ToInt32(dt.Rows[month5]["q0fqcqty"].ToString());
                            q2fqcqty += Convert.ToInt32(dt.Rows[month5]["q2fqcqty"].ToString());
                            q3fqcqty += Convert.ToInt32(dt.Rows[month5]["q3fqcqty"].ToString());
                            firstpass += Convert.ToDouble(dt.Rows[month5]["firstpass"].ToString());
                            productpass += Convert.ToDouble(dt.Rows[month5]["productpass"].ToString());
                        }
                        DataRow forthWeek = datapass.NewRow();
                        forthWeek["datetimes"] = "第四周";
                        forthWeek["allelqty"] = allelqty;
                        forthWeek["elq2qty"] = elq2qty;
                        forthWeek["allfqcqty"] = allfqcqty;
                        forthWeek["q0fqcqty"] = q0fqcqty;
                        forthWeek["q2fqcqty"] = q2fqcqty;
                        forthWeek["q3fqcqty"] = q3fqcqty;
                        forthWeek["firstpass"] = (Math.Round(firstpass / 7, 2)).ToString();
                        forthWeek["productpass"] = (Math.Round(productpass / 7, 2)).ToString();
                        datapass.Rows.Add(forthWeek);
                    }
                }               
                //统计月
                if (month1 + 1 == numberOfDays)
                {
                    // Runs only on the last day, so the month row is always the final row of
                    // datapass. It sums every day row and divides the yields by the day count, for
                    // example a firstpass sum of 2850 over 30 days gives 95.
                    for (int monthall = 0; monthall < numberOfDays; monthall++)
                    {
                        allelqty += Convert.ToInt32(dt.Rows[monthall]["allelqty"].ToString());
                        elq2qty += Convert.ToInt32(dt.Rows[monthall]["elq2qty"].ToString());
                        allfqcqty += Convert.ToInt32(dt.Rows[monthall]["allfqcqty"].ToString());
                        q0fqcqty += Convert.ToInt32(dt.Rows[monthall]["q0fqcqty"].ToString());
                        q2fqcqty += Convert.ToInt32(dt.Rows[monthall]["q2fqcqty"].ToString());
                        q3fqcqty += Convert.ToInt32(dt.Rows[monthall]["q3fqcqty"].ToString());
                        firstpass += Convert.ToDouble(dt.Rows[monthall]["firstpass"].ToString());
                        productpass += Convert.ToDouble(dt.Rows[monthall]["productpass"].ToString());
                    }
                    DataRow monthRow = datapass.NewRow();
                    // The label is the month number without a leading zero, followed by the month
                    // character.
                    monthRow["datetimes"] = month.ToString() + "月";
                    monthRow["allelqty"] = allelqty;
                    monthRow["elq2qty"] = elq2qty;
                    monthRow["allfqcqty"] = allfqcqty;
                    monthRow["q0fqcqty"] = q0fqcqty;
                    monthRow["q2fqcqty"] = q2fqcqty;
                    monthRow["q3fqcqty"] = q3fqcqty;
                    monthRow["firstpass"] = (Math.Round(firstpass / numberOfDays, 2)).ToString();
                    monthRow["productpass"] = (Math.Round(productpass / numberOfDays, 2)).ToString();
                    datapass.Rows.Add(monthRow);
                }
            }

            DataTable dtt = new DataTable();
            // Each datapass row becomes a column named by its datetimes text.
            // DataColumnCollection.Add throws on a repeated name, so every label must be distinct.
            for (int i = 0; i < datapass.Rows.Count; i++) {
                dtt.Columns.Add(datapass.Rows[i]["datetimes"].ToString());              
            }           
            // Builds nine rows, one per column ordinal of datapass. Row i holds that column's
            // value for each of the first monthdays entries, which turns the table on its side.
            for (int i = 0; i < 9; i++) {
                DataRow row = dtt.NewRow();             
                for (int j = 0; j < monthdays; j++) {                   
                    row[j] = datapass.Rows[j][i];
                }
                dtt.Rows.Add(row);
            }
            // Row 0 holds the datetimes labels, which are already the column names, so removing it
            // leaves the eight metric rows.
            dtt.Rows.RemoveAt(0);
            // Serialises the sideways table, so each JSON record is one metric with a value per
            // day, week and month column.
            return Json(dtt);
        }
    }
}
