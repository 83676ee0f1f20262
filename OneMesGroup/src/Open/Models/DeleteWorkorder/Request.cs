/*
 * Request names the workorder to delete by code; Response adds no members beyond ResponseBase.
 */
namespace One.MesGroup.Open.Models.DeleteWorkorder
{
    // ---------- [Request/Response] ----------

    public class Request : RequestBase
    {
        /// <summary>
        /// 工单代码。
        /// </summary>
        public string Code { get; set; }

    }

    public class Response : ResponseBase
    {

    }
}
