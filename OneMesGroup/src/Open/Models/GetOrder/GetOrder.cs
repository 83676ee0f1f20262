namespace One.MesGroup.Open.Models.GetOrder
{
    // ---------- [Request/Response] ----------

    /// <summary>
    /// <para>Order</para>
    /// <para>指定代码</para>
    /// </summary>
    public class Request : RequestBase
    {
        /// <summary>
        /// 订单代码。
        /// </summary>
        public string Code { get; set; }
    }

    /// <summary>
    /// <para>Order</para>
    /// <para>指定代码</para>
    /// </summary>
    public class Response : ResponseBase
    {
        /// <summary>
        /// 订单。
        /// </summary>
        public Order Order { get; set; }
    }
}
