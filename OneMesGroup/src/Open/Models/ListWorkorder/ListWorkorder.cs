namespace One.MesGroup.Open.Models.ListWorkorder
{
    // ---------- [Request/Response] ----------
    /// <summary>
    /// <para>Workorder</para>
    /// <para>工单列表</para>
    /// </summary>
    public class Request : RequestBase
    {

    }

    /// <summary>
    /// <para>Workorder</para>
    /// <para>工单列表</para>
    /// </summary>
    public class Response : ResponseBase
    {
        /// <summary>
        /// 代码列表。
        /// </summary>
        public string[] Codes { get; set; }
    }
}
