/*
 * Holds a work order's number, product code, sales order and planned quantity, with no table
 * mapping.
 */
using System;

namespace One.Wms
{
    /// <summary>工单基本信息（MES wo_mfg）。</summary>
    public class WoInfo
    {
        public string workorder { get; set; }

        public string product_code { get; set; }

        public string sale_order { get; set; }

        public int plan_qty { get; set; }
    }
}
