/*
 * For the valbenex profile only, each run recomputes and saves the CTM monthly summary for every
 * month from October 2021 through last month, oldest first. The constructor opens the MesReport
 * client and passes it through StatisticalData to Top, where one CTM月度汇总 instance handles every
 * month. A month whose QueryAndSave returns non-empty text is logged, and the loop moves on to the
 * next month.
 */
using System;
using Apewer;
using Apewer.Source;
using Source = Apewer.Source;
using One.MesReport.Table;

namespace One.MesReport.Cron
{
    [Cron(60)]
    public class CTM月度汇总_瞩日
    {
        public CTM月度汇总_瞩日()
        {
            if (OneProgram.ProfileName != "valbenex")
            {
                return;
            }
            using (Source.IDbClient report = OneSources.MesReport())
            {
                StatisticalData(report);
            }
        }

        private void StatisticalData(Source.IDbClient report)
        {
            Top(report);
        }

        private void Top(Source.IDbClient report)
        {
            using (CTM月度汇总 monthView = new CTM月度汇总())
            {
                DateTime dt1 = System.Convert.ToDateTime("2021-10-01");
                DateTime dt2 = DateTime.Now.AddMonths(-1);
                // Counts whole months from October 2021 to last month. For example, on 2022-03-15
                // dt2 is 2022-02-15, so month = 1*12 + (2 - 10) = 4. The loop then runs five
                // times, covering October 2021 through February 2022.
                int month = (dt2.Year - dt1.Year) * 12 + (dt2.Month - dt1.Month);

                for (int i = 0; i < month + 1; i++)
                {
                    DateTime m_dt = dt1.AddMonths(i);

                    int year = m_dt.Year;
                    int m = m_dt.Month;

                    string result1 = monthView.QueryAndSave(year, m);
                    if (!result1.IsEmpty())
                    {

                        Logger.Write(this, $"同步CTM月度汇总错误：{year}年{m}月{result1}");
                    }

                }
            }
        }
    }
}
