/*
 * Holds the purchase-order form identifier and a view-response shape. CGOrdViewResponse pairs a
 * status with a Result of type CGOrdView, which has no properties and so carries no result fields.
 */
using System;
using Apewer;

namespace One.MesGroup.VelriVex.Models.CGOrd
{
    /// <summary>
    /// 采购订单
    /// </summary>
    public class CGOrd
    {
        public readonly string FormId = "PUR_PurchaseOrder"; //采购订单标识
    }




    [Serializable]
    public class CGOrdViewResponse
    {
        public ResponseStatus ResponseStatus { get; set; }

        public CGOrdView Result { get; set; } //返回报头信息
    }

    /// <summary>
    /// 返回采购订单的信息
    /// </summary>

    [Serializable]
    public class CGOrdView
    {

    }
}
