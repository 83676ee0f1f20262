/*
 * Static holder whose only member is the nested status enum.
 */
namespace One.Wms
{
    /// <summary>成品其他出库单（wh_other_stockout）。</summary>
    public static class OtherStockOut
    {
        /// <summary>单据状态：保存后待出库为 1，出库完成为 2。</summary>
        public enum status
        {
            Pending = 1,
            Finish = 2,
        }
    }
}
