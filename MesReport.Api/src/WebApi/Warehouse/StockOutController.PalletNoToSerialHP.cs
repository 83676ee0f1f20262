/*
 * Reads pallet number, final, power and current grade and cell color from a posted body,
 * normalizes each with GetText and returns DT's lookup as Json; any exception becomes Failure.
 */
using Apewer;
using Apewer.AspNetBridge;
using System;
using Warehouse.DAL.Report;

namespace Warehouse.WebApi.Warehouse
{
    /// <summary>出库。</summary>
    public partial class StockOutController : BaseController
    {


        /// <summary>获取条码：Serial Number, HP Number 下的所有的信息。</summary>
        [HttpPost, Route("api/StockOut/GetPalletNoToSerialHP")]
        public IHttpActionResult GetPalletNoToSerialHP(dynamic input)
        {
            try
            {
                // Arguments are positional, so their order must match the callee's parameters.
                var result = DT.GetPalletNoToSerialHP(
                    GetText(input.palletno),                      // 0 托盘号
                    GetText(input.finalgrade),
                    GetText(input.powergrade),
                    GetText(input.currentgrade),
                    GetText(input.cellcolor));

                return Json(result);
            }
            catch (Exception ex) { return Failure(ex); }
        }

        public static string GetText(dynamic input)
        {
            // Null gives null, while "Invalid date" gives an empty string.
            if (input is null) return default;
            if (input as string == "Invalid date") return "";
            // Non-string values whose ToString text is "Invalid date" also become empty; a failing
            // ToString yields null.
            try { string text = input.ToString(); return text == "Invalid date" ? "" : text; } catch { return default; }
        }

    }
}
