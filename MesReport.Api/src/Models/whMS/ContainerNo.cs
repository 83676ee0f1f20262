/*
 * Plain models with no table mapping. ContainerNo holds the named parts of a container number,
 * ContainerCodeRules holds four string parts, and StockInLossRateReportModal carries the filter
 * fields of a report query.
 */
using System.Web;
using Warehouse.Models;
using Apewer;

namespace Warehouse.Models.whMS
{
    public class ContainerNo
    {

        /// <summary>
        /// 原产地
        /// </summary>
        public string OriginPalce { get; set; }

        /// <summary>
        /// 部门
        /// </summary>
        public string Department { get; set; }

        /// <summary>
        /// 日期
        /// </summary>
        public string Date { get; set; }

        /// <summary>
        /// 流水
        /// </summary>
        public string Sequence { get; set; }

        /// <summary>
        /// 销售订单
        /// </summary>
        public string SaleOrder { get; set; }

        /// <summary>
        /// 功率分档
        /// </summary>
        public string Power { get; set; }
    }
    /// <summary>
    /// Four free-form string parts; nothing here checks or joins them, so callers decide how they
    /// combine.
    /// </summary>
    public class ContainerCodeRules
    {
        public string Part1 { get; set; }
        public string Part2 { get; set; }
        public string Part3 { get; set; }
        public string Part4 { get; set; }
    }

    /// <summary>
    /// Times are strings, so callers must parse BegTime and EndTime before comparing dates.
    /// </summary>
    public class StockInLossRateReportModal
    {
        public string BegTime { get; set; }
        public string EndTime { get; set; }
        public string AreaCode { get; set; }
        public string ShiftId { get; set; }
        public string CodeFront { get; set; }
        public string CellTypecode { get; set; }
        public string materialCode { get; set; }
    }
}
