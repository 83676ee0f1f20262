/*
 * Picks laminator line records whose code is in a given list and adds a summary of each: code,
 * status, total in whole sixties, and rate as a percentage.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.WebApi.DeviceReport
{
    public partial class LaminatorController : BaseController
    {
        #region 贴合机

        private static bool IsListedLine(string[] Wks, dynamic x)
        {
            // Matching is exact and case-sensitive on the code's string form.
            return Wks.ToList().Contains(x.code.ToString());
        }

        private static void AddLineItem(List<object> list, dynamic x)
        {
            // A total of 150 floors to 2, and a rate of 0.12346 is first rounded to 0.1235, then
            // becomes 12.35.
            list.Add(new
            {
                code = x.code.ToString(),
                status = x.status.ToString(),
                total = Math.Floor(decimal.Parse(x.total.ToString()) / 60),
                rate = decimal.Parse(x.rate.ToString("#0.0000")) * 100
            });
        }

        #endregion
    }
}
