using Apewer;

namespace One.Wms
{
    /// <summary>
    /// Status of a container (wh_container.status). The code names the same values in three ways
    /// (OPEN/CLOSED/..., ReadyForCombine/ReadyForDelivery/..., and the Chinese names); 3 is shipped,
    /// as the reports query it, and 2 is closed.
    /// </summary>
    public enum WhContainerStatus
    {
        [Caption("装柜中")] OPEN = 1,
        ReadyForCombine = OPEN,
        [Caption("已关闭")] CLOSED = 2,
        Closed = CLOSED,
        ReadyForDelivery = CLOSED,
        已装柜 = CLOSED,
        [Caption("已发货")] SHIPPED = 3,
        Completed = SHIPPED,
        已发货 = SHIPPED,
        [Caption("退回柜")] DEL = 4,
        Deleting = DEL,
        [Caption("已退回")] RETURN = 5,
        [Caption("处理中")] Busy = 6,
        [Caption("已装车")] 已装车 = 7,
        [Caption("已出货未上报")] 已出货未上报 = 8,
        [Caption("NCC出库被阻拦")] NCC出库被阻拦 = 9,
        NCC = NCC出库被阻拦,
        [Caption("销售出库中")] 销售出库中 = 10,
        [Caption("发货已确认")] DeliveryConfirmed = 11,
        [Caption("入库已确认")] EntryConfirmed = 12,
    }
}
