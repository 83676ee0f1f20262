using Apewer;

namespace One.Wms
{
    /// <summary>
    /// Status of a packed pallet (wh_pack_pallets.status): 0 applied, 1 booked, 2 in stock,
    /// 3 in a delivery batch, 4 combined into a container, 9 shipped.
    /// </summary>
    public enum PalletStatus
    {
        [Caption("已删除")] Deleted = -2,
        [Caption("已退库")] Returned = -1,
        [Caption("已申请")] Applied = 0,
        [Caption("待入库")] Booked = 1,
        [Caption("在库")] InStore = 2,
        [Caption("已分批")] UNCOMBINED = 3,
        [Caption("已拼柜")] COMBINED = 4,
        [Caption("其他出库中")] StockingOut = 5,
        [Caption("已发货")] Shipped = 9,
    }
}
