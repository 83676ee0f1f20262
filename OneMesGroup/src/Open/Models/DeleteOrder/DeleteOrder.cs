/*
 * Request and response shapes for deleting an order by its code; the response adds nothing to its
 * base.
 */
namespace One.MesGroup.Open.Models.DeleteOrder
{
    // ---------- [Request/Response] ----------

    public class Request : RequestBase
    {
        /// <summary>
        /// 订单代码。
        /// </summary>
        public string Code { get; set; }

    }

    public class Response : ResponseBase
    {

    }
}
