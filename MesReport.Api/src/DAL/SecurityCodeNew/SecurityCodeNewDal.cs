/*
 * Builds and runs one raw SQL query that returns, for each serial number, the security code and QR
 * code from its most recent log entry. Caller inputs become optional WHERE fragments: the date
 * bounds go into the inner grouping, while the work-order and serial filters apply to the outer
 * joined result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.SecurityCodeNew
{
    public class SecurityCodeNewDal
    {
        /// <summary>
        /// The date filter applies only when TestBeginTime is non-empty, and then TestEndTime, when
        /// set, is used as the upper bound. Null Lot or woList throws before any query runs.
        /// </summary>
        public List<dynamic> SecurityCodeNew( string Lot, List<string> woList, string TestBeginTime, string TestEndTime)
        {
            using (mesModel db = new mesModel())
            {
                string wheres = string.Empty;
                string wheres1 = string.Empty;
                if (!string.IsNullOrEmpty(TestBeginTime))
                {
                    wheres = wheres + "and a.create_date >= '" + (Convert.ToString(TestBeginTime) ?? "").Replace("'", "''") + "'";
                    wheres = wheres + (string.IsNullOrEmpty(TestEndTime) ? "" : "and a.create_date <= '" + (Convert.ToString(TestEndTime) ?? "").Replace("'", "''") + "'");
                }
                
                // Each work order has its single quotes doubled, and the items are joined with ','
                // inside the outer quotes, so ["W1","W'2"] becomes IN ('W1','W''2'); an empty list
                // adds no filter.
                if (woList.Any())
                {
                    var WOs = string.Join("','", woList.Select(wo => (wo ?? "").Replace("'", "''")));
                    wheres1 = wheres1 + " and b.workorder IN ('" + WOs + "')";
                }

                if (!string.IsNullOrEmpty(Lot.ToString()))
                {
                    wheres1 = wheres1 + " and aa.serial_nbr in (" + QuoteSerialList(Convert.ToString(Lot)) + ")";
                }
                // The inner query finds each serial's latest create_date within the date window,
                // and joining the log back on serial and that time picks that row's codes, so two
                // log rows sharing the same latest time both appear.
                string sql = @"
  select aa.serial_nbr,c.SecurityCode,c.qrCode
  from (select a.serial_nbr,max(a.create_date) times
  FROM [mes_main].[dbo].[wks_SerialSecurityCode_Log] a
  where 1 = 1 " + wheres + @"
  group by a.serial_nbr) aa
  left join [mes_main].[dbo].[wks_SerialSecurityCode_Log] c
  on aa.serial_nbr = c.serial_nbr and aa.times = c.create_date
  left join mes_main.dbo.assembly_status b
  on aa.serial_nbr = b.serial_nbr
where 1 = 1 " + wheres1;

                return db.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// Turns a comma-separated lot string into a quoted SQL list: "A1, 'B2' ,,C'3" gives
        /// 'A1','B2','C''3'. Blank items are dropped, and an already quoted item is unwrapped and
        /// unescaped first so it is not quoted twice.
        /// </summary>
        private static string QuoteSerialList(string lot)
        {
            var items = lot.Split(',')
                .Select(s => s.Trim())
                .Where(s => s.Length > 0)
                .Select(s => (s.Length >= 2 && s.StartsWith("'") && s.EndsWith("'"))
                    ? s.Substring(1, s.Length - 2).Replace("''", "'")
                    : s)
                .Select(s => "'" + s.Replace("'", "''") + "'");
            return string.Join(",", items);
        }
    }
}
