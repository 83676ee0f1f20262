namespace One.MesGroup.Open.Models.GetWorkorder
{
    // ---------- [Request/Response] ----------

    /// <summary>
    /// <para>Workorder</para>
    /// <para>指定代码</para>
    /// </summary>
    public class Request : RequestBase
    {
        /// <summary>
        /// 工单代码。
        /// </summary>
        public string Code { get; set; }

    }

    /// <summary>
    /// <para>Workorder</para>
    /// <para>指定代码</para>
    /// </summary>
    public class Response : ResponseBase
    {
        /// <summary>
        /// 新工单。
        /// </summary>
        public Workorder Workorder { get; set; }

    }
}
