/*
 * Builds a yield-rate report for one area from once_arate_record rows. It produces a year total,
 * one entry per month so far this year, one per week of the current month, and on days other than
 * Sunday one per day of the current week. Each entry is labelled, and the label is appended to a
 * column list and used as the key in four expando objects holding the rate text, the rate number,
 * the summed _heltotal and the _heltotal minus _helqualify difference. Every query runs on one Dao
 * opened for the whole method, and daily rows are collected first so the week totals and daily
 * columns can reuse them without further queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Warehouse.Models.ReportModel;
using One.MesReport;

namespace Warehouse.DAL.Report
{
   public partial class RateDal
    {
        /// <summary>
        /// Returns a model whose columns list keeps the label order: year, months, weeks, then
        /// days. Every dictionary uses the same labels, so each label must occur only once, because
        /// IDictionary.Add throws on a duplicate key.
        /// </summary>
        public OnceARateAllyearModel GetOnceARateAllyear(string areacode,string worktimestart)
        {
            OnceARateAllyearModel model = new OnceARateAllyearModel();
            // A null area code becomes an empty string, and single quotes are doubled so the value
            // stays inside the quoted SQL literal it is concatenated into.
            var areacodeSql = (areacode ?? "").Replace("'", "''");
            var starttime = DateTime.Now.ToString("yyyy-MM-dd");
            var now = DateTime.Now.DayOfWeek.ToString();

            var calendar = new GregorianCalendar();
            // Week numbers count Monday as the first day, with week 1 starting on January 1, so a
            // Sunday closes the week that began on the previous Monday.
            var week = calendar.GetWeekOfYear(DateTime.Now, CalendarWeekRule.FirstDay, DayOfWeek.Monday);

            // This is the first day of the current month with the current time of day, for example
            // the 1st of April when today is the 17th.
            var thismonth = DateTime.Now.AddDays(1 - DateTime.Now.Day);
            var nextmonth = thismonth.AddMonths(1);
            var endthismonth = nextmonth.AddDays(-1);
            var nextyear = DateTime.Now;

            nextyear = nextyear.AddYears(-1);

            var starttime1 = nextyear.Year;
            var endtime = DateTime.Now.Year;
            var starttime2 = DateTime.Now;
            // One month back from today; its Month value decides between the January-only branch
            // and the month loop below.
            starttime2 = starttime2.AddMonths(-1);

            // The current month number, later used as a divisor for the year's per-month averages
            // of the counts.
            var endtime2 = DateTime.Now.Month;
            List<string> list = new List<string>();
            list.Add(endtime.ToString() + "年");
            using (Dao dao = Dao.MesReport())
            {
                // Each expando object is cast to IDictionary<string, object> so that keys built at
                // run time, such as "2024年" or "WK14", can be added as properties.
                dynamic rateTexts = new System.Dynamic.ExpandoObject();
                //rate
                dynamic rateNumbers = new System.Dynamic.ExpandoObject();
                //number
                dynamic helTotals = new System.Dynamic.ExpandoObject();
                dynamic helDefects = new System.Dynamic.ExpandoObject();
                var star = endtime.ToString() + "-"+ "01"+ "-"+ "01";
                var end = endtime.ToString() + "-" + "12" + "-" + "31 ";
                // Selects every record for the area whose _date falls between January 1 and
                // December 31 of the current year.
                var sql = "select * from mes_report.dbo.once_arate_record where  _areacode ='" + areacodeSql + "' and _date<='" + end  + "' and _date>='" + star + "'";
                var monthWorkData = dao.DynamicListFromSql(sql);
                if (monthWorkData == null || monthWorkData.Count == 0)
                {
                    var endstr12 = endtime.ToString() + "年";
                    ((IDictionary<string, object>)rateTexts).Add(endstr12, "0" + "%");
                    ((IDictionary<string, object>)rateNumbers).Add(endstr12, 0);
                    ((IDictionary<string, object>)helTotals).Add(endstr12, 0);
                    ((IDictionary<string, object>)helDefects).Add(endstr12, 0);
                }
                else
                {
                    double rate = 0;
                    double ratenumber = 0;
                    int pass = 0;
                    int heltotal = 0;
                    foreach (var item in monthWorkData)
                    {

                        // Rows with a rate of zero or less are left out of the average and out of
                        // both counts.
                        if (item._rate > 0)
                        {
                            rate += item._rate;
                            ratenumber++;
                            pass += item._heltotal;
                            // pass accumulates _heltotal and heltotal accumulates _helqualify, so
                            // pass minus heltotal below is the total not qualified.
                            heltotal += item._helqualify;
                        }
                    }
                    ((IDictionary<string, object>)rateTexts).Add(endtime.ToString() + "年", (ratenumber == 0 ? 0 : rate / ratenumber).ToString("#0.00") + "%");
                    ((IDictionary<string, object>)rateNumbers).Add(endtime.ToString() + "年", Convert.ToDouble((ratenumber == 0 ? 0 : rate / ratenumber).ToString("#0.00")));
                    ((IDictionary<string, object>)helTotals).Add(endtime.ToString() + "年", (pass / endtime2).ToString("#.##"));
                    ((IDictionary<string, object>)helDefects).Add(endtime.ToString() + "年", ((pass - heltotal) / endtime2).ToString("#.##"));
                }
                // The month one back is December only when today is in January, so this branch
                // reports just the current month.
                if (starttime2.Month == 12)
                {
                    var myear = DateTime.Now.Month;
                    list.Add(myear.ToString() + "月");

                    var stryear = DateTime.Now.ToString("yyyy-MM-01");

                    var yyear =Convert.ToDateTime(stryear);
                    yyear = yyear.AddMonths(1);
                    yyear = yyear.AddDays(-1);
                    var stryear2 = yyear.ToString("yyyy-MM-dd");
                    var sql1 = "select * from mes_report.dbo.once_arate_record where  _areacode ='" + areacodeSql + "' and _date<='" + stryear2 + "' and _date>='" + stryear + "'";
                    var hourWorkData2 = dao.DynamicListFromSql(sql1);
                    //[month:12]为查了仅当前月份的数据
                    if (hourWorkData2 == null || hourWorkData2.Count == 0)
                    {
                        ((IDictionary<string, object>)rateTexts).Add(myear.ToString() + "月", "0" + "%");
                        ((IDictionary<string, object>)rateNumbers).Add(myear.ToString() + "月", 0);
                        ((IDictionary<string, object>)helTotals).Add(myear.ToString() + "月", 0);
                        ((IDictionary<string, object>)helDefects).Add(myear.ToString() + "月", 0);
                    }
                    else
                    {
                        double rate = 0;
                        double rate2 = 0;
                        int count = 0;
                        int count2 = 0;
                        foreach (var p in hourWorkData2)
                        {
                            if (p._rate > 0)
                            {
                                rate += Convert.ToDouble(p._rate);
                                count = count + p._heltotal;
                                count2 = count2 + p._helqualify;
                                rate2++;
                            }
                        }
                        ((IDictionary<string, object>)rateTexts).Add(myear.ToString() + "月", (rate2 == 0 ? 0 : rate / rate2).ToString("#0.00") + "%");
                        ((IDictionary<string, object>)rateNumbers).Add(myear.ToString() + "月", Convert.ToDouble((rate2 == 0 ? 0 : rate / rate2).ToString("#0.00")));
                        ((IDictionary<string, object>)helTotals).Add(myear.ToString() + "月", count);
                        ((IDictionary<string, object>)helDefects).Add(myear.ToString() + "月", count - count2);
                    }

                }
                else
                {
                    // i runs from (current month − 1) down to 0, so in April it takes 3, 2, 1 and
                    // 0 and covers January through April in that order.
                    for (var i = starttime2.Month; i > -1; i--)
                    {
                        var myear = DateTime.Now;
                        myear = myear.AddMonths(-i);
                        list.Add(myear.Month.ToString() + "月");
                        var monthof = DateTime.Now;
                        monthof = monthof.AddMonths(-i);
                        var monday = monthof.ToString("yyyy-MM-01");
                        // The first day of the month is reparsed, moved forward one month and then
                        // back one day, which gives that month's last day (for example 2-29 in a
                        // leap year) as the upper bound.
                        var yyear = Convert.ToDateTime(monday);
                        yyear = yyear.AddMonths(1);
                        yyear = yyear.AddDays(-1);
                        var supday = yyear.ToString("yyyy-MM-dd");
                        var sql3 = "select * from mes_report.dbo.once_arate_record where  _areacode ='" + areacodeSql + "' and _date<='"+ supday + "' and _date>='" + monday + "'";
                        var monthWorkData1 = dao.DynamicListFromSql(sql3);
                        if (monthWorkData1 == null || monthWorkData1.Count == 0)
                        {
                            ((IDictionary<string, object>)rateTexts).Add(myear.Month.ToString() + "月", "0" + "%");
                            ((IDictionary<string, object>)rateNumbers).Add(myear.Month.ToString() + "月", 0);
                            ((IDictionary<string, object>)helTotals).Add(myear.Month.ToString() + "月", 0);
                            ((IDictionary<string, object>)helDefects).Add(myear.Month.ToString() + "月", 0);
                        }
                        else
                        {
                            // Unlike the year row, the monthly counts are stored as plain sums,
                            // not divided.
                            double monthrate = 0;
                            double ratenumber = 0;
                            int pass = 0;
                            int heltotal = 0;
                            foreach (var item in monthWorkData1)
                            {
                                if (item._rate > 0)
                                {
                                    monthrate += Convert.ToDouble(item._rate);
                                    pass += item._heltotal;
                                    heltotal += item._helqualify;
                                    ratenumber++;
                                }
                            }
                            ((IDictionary<string, object>)rateTexts).Add(myear.Month.ToString() + "月", (ratenumber == 0 ? 0 : monthrate / ratenumber).ToString("#0.00") + "%");
                            ((IDictionary<string, object>)rateNumbers).Add(myear.Month.ToString() + "月", Convert.ToDouble((ratenumber == 0 ? 0 : monthrate / ratenumber).ToString("#0.00")));
                            ((IDictionary<string, object>)helTotals).Add(myear.Month.ToString() + "月", pass);
                            ((IDictionary<string, object>)helDefects).Add(myear.Month.ToString() + "月", pass - heltotal);

                        }
                    }

                }
                
                // The week number of the month's first day is the first week column, so a month
                // starting midweek still gets that partial week.
                int firstweek = calendar.GetWeekOfYear(thismonth, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
                var nowstr = thismonth.DayOfWeek.ToString();
               int i1;
                bool _s;
                // On a Sunday the week range goes one past today's week and no daily columns are
                // added. On other days the range ends at today's week and _s turns on the daily
                // columns.
                if (now== "Sunday")
                {
                    _s = false;
                    i1 = week+1;
                }
                else
                {
                    i1 = week;
                    _s = true;
                }
                List<dynamic> onedataall = new List<dynamic>();
                var nownow = DateTime.Now;
                // Both dates are cut to midnight so that Subtract gives whole days: on the 17th,
                // num.Days is 16.
                var dtnow = Convert.ToDateTime(nownow.ToShortDateString());
                var store = Convert.ToDateTime(thismonth.ToShortDateString());
                var num = (dtnow.Subtract(store));
                // i counts down from num.Days to 0, so the days run from the first of the month
                // through today, oldest first.
                for (var i = num.Days; i > -1; i--)
                {
                    var days = DateTime.Now.AddDays(-i);
                    var stime =days.ToString("MM-dd");
                    //每天数值
                    var sql4 = "select * from mes_report.dbo.once_arate_record where _date='" + DateTime.Now.AddDays(-i).ToString("yyyy-MM-dd") + "' and _areacode ='" + areacodeSql + "' ";
                    // Only the first row returned for a day is used. A day without rows is still
                    // added, with zeros, so every day of the month so far appears once.
                    var onedata = dao.DynamicListFromSql(sql4);
                    if (onedata!=null && onedata.Count>0)
                    {
                       var dayweek= calendar.GetWeekOfYear(DateTime.Now.AddDays(-i), CalendarWeekRule.FirstDay, DayOfWeek.Monday);
                        // Each entry is read back dynamically as date, rate, heltotal, helqualify
                        // and week. The date is the "MM-dd" text, which also serves as the column
                        // label.
                        dynamic a1 = new DayRate<string, object, object, object,int>(stime, onedata[0]._rate, onedata[0]._heltotal, onedata[0]._helqualify, dayweek);
                        onedataall.Add(a1);
                    }
                    else
                    {
                        var dayweek = calendar.GetWeekOfYear(DateTime.Now.AddDays(-i), CalendarWeekRule.FirstDay, DayOfWeek.Monday);
                        dynamic a2 = new DayRate<string, int, int, int, int>(stime,0,0,0,dayweek);
                        onedataall.Add(a2);
                    }
                }

                // The loop includes i1, so it runs from the first week of the month through
                // today's week, or one week further on a Sunday.
                for (var number = firstweek; number < (i1 + 1); number++)
                {
                    list.Add("WK" + number.ToString());
                    double rate = 0;
                    double ratenumber = 0;
                    int pass = 0;
                    int heltotal = 0;
                    foreach (var item in onedataall)
                    {
                        // Only days from the first of the month onward were collected, so a week
                        // that started in the previous month is averaged over this month's days
                        // alone.
                        if (item.week == number)
                        {
                            if (item.rate > 0)
                            {
                                rate += Convert.ToDouble(item.rate);
                                ratenumber++;
                                pass += item.heltotal;
                                heltotal += item.helqualify;
                            }
                          
                        }                 

                    }
                    // A week with no positive daily rate gets 0.00 instead of a division by zero.
                    if (ratenumber == 0)
                    {
                        ((IDictionary<string, object>)rateTexts).Add("WK" + number.ToString(), (ratenumber).ToString("#0.00") + "%");
                        ((IDictionary<string, object>)rateNumbers).Add("WK" + number.ToString(), Convert.ToDouble(ratenumber.ToString("#0.00")));
                    }
                    else
                    {
                        ((IDictionary<string, object>)rateTexts).Add("WK" + number.ToString(), (rate / ratenumber).ToString("#0.00") + "%");
                        ((IDictionary<string, object>)rateNumbers).Add("WK" + number.ToString(), Convert.ToDouble((rate / ratenumber).ToString("#0.00")));
                    }
                  


                    ((IDictionary<string, object>)helTotals).Add("WK" + number.ToString(), pass);
                    ((IDictionary<string, object>)helDefects).Add("WK" + number.ToString(), pass - heltotal);
                }
                // Daily columns are added only for days whose week number equals today's, which
                // are the days of the current week up to today.
                if (_s)
                {
                    foreach (var items in onedataall)
                    {
                        if (items.week==week)
                        {
                            list.Add(items.date);
                            ((IDictionary<string, object>)rateTexts).Add(items.date ,items.rate.ToString("#0.00") + "%");
                            ((IDictionary<string, object>)rateNumbers).Add(items.date , Convert.ToDouble(items.rate.ToString("#0.00")));
                            ((IDictionary<string, object>)helTotals).Add(items.date , items.heltotal);
                            ((IDictionary<string, object>)helDefects).Add(items.date , items.heltotal- items.helqualify);
                        }
                        
                    }
                }
                // The model gets the shared column list and the four dictionaries, whose keys are
                // in the same order.
                model.columns = list;
                model.data = rateTexts;
                model.number = rateNumbers;
                model.heltotal =helTotals;
                model.heldef =helDefects;
            }
            // The model is returned after the Dao is disposed by the using block; it holds only
            // the values copied into the list and expandos.
            return model;
        }
    }
}
