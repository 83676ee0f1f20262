using System.ComponentModel;

namespace One.Wms
{
    /// <summary>Status of a delivery order (wh_delivery_ord.status): open until it is shipped (9).</summary>
    public enum DeliveryStatus
    {
        [Description("待发货")] Open = 1,
        [Description("已发货")] Shipped = 9,
    }
}
