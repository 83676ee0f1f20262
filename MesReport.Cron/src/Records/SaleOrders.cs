/*
 * Has no Table or Column attributes, unlike the Table-mapped records beside it, and carries the
 * order code with a 64-bit planned total.
 */
using System;

namespace One.MesReport
{
    /// <summary>
    /// 销售订单（或工单）及其计划数量，按列名从查询填充。
    /// </summary>
    [Serializable]
    public class SaleOrders
    {
        public string SaleOrder { get; set; }

        public long TotalNum { get; set; }
    }
}
