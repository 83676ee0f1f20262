using System.ComponentModel;

namespace One.Wms
{
    /// <summary>Status of a delivery batch (wh_delivery_batch.status): open (1) or closed when full (2).</summary>
    public enum DeliveryBatchStatus
    {
        [Description("未满")] Open = 1,
        [Description("已满")] Closed = 2,
    }
}
