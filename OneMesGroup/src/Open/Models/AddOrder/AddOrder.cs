/*
 * Request and response shapes for adding an order through the open interface; the response returns
 * the Order.
 */
namespace One.MesGroup.Open.Models.AddOrder
{
    // ---------- [Request/Response] ----------

    public class Request : RequestBase
    {
        /// <summary>
        /// 订单代码。
        /// </summary>
        public string Code { get; set; }
        public string ProductCode { get; set; }
        /// <summary>
        /// BeginTime and EndTime arrive as strings here, whereas OrderData holds DateTime, so a
        /// string must be parsed before it can fill those fields.
        /// </summary>
        public string BeginTime { get; set; }
        public string EndTime { get; set; }
        public string Customer { get; set; }
        public int SaleNum { get; set; }
        public int TotalNum { get; set; }
        public int InboundNum { get; set; }
        public string PowerGear { get; set; }
        public string PowerGearRange1 { get; set; }
        public string PowerGearRange2 { get; set; }
        public string Creator { get; set; }

        /// <summary>
        /// 创建类型（0 或 1）。
        /// </summary>
        public int Type { get; set; }

    }

    public class Response : ResponseBase
    {
        public Order Order { get; set; }

    }
}
