using System;

namespace One.MesGroup.Open.Models.ListOrder
{
    // ---------- [Request/Response] ----------

    /// <summary>
    /// <para>Order</para>
    /// <para>订单列表</para>
    /// </summary>
    [Serializable]
    public class Request : RequestBase
    {

    }

    /// <summary>
    /// <para>Order</para>
    /// <para>订单列表</para>
    /// </summary>
    [Serializable]
    public class Response : ResponseBase
    {
        /// <summary>
        /// 列表。
        /// </summary>
        public Order[] Orders { get; set; }
    }
}
