/*
 * Request carries the order code plus replacement field values for an order edit; Response returns
 * an Order under the name Order.
 */
namespace One.MesGroup.Open.Models.EditOrder
{
    // ---------- [Request/Response] ----------

    public class Request : RequestBase
    {
        /// <summary>
        /// 订单代码。
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Times are plain strings, so their format is left to the sender and receiver.
        /// </summary>
        public string BeginTime { get; set; }
        public string EndTime { get; set; }
        public string Customer { get; set; }
        /// <summary>
        /// Counts are int, matching the Int32 counts on Order.
        /// </summary>
        public int SaleNum { get; set; }
        public int TotalNum { get; set; }
        public int InboundNum { get; set; }
        public string PowerGear { get; set; }
        public string PowerGearRange1 { get; set; }
        public string PowerGearRange2 { get; set; }

    }

    /// <summary>
    /// <para>Order</para>
    /// <para>编辑订单</para>
    /// </summary>
    public class Response : ResponseBase
    {
        /// <summary>
        /// 原订单。
        /// </summary>
        public Order Order { get; set; }

    }
}
