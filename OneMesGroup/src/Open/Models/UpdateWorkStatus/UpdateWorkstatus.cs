namespace One.MesGroup.Open.Models.UpdateWorkStatus 
{
    // ---------- [Request/Response] ----------

    public class Request : RequestBase
    {
        /// <summary>
        /// 工单代码。
        /// </summary>
        public string? Code { get; set; }

        /// <summary>
        /// The property name keeps its snake-case form because it is the serialized key. Code and
        /// status are both nullable strings.
        /// </summary>
        public string? wo_status { get; set; }

    }

    /// <summary>
    /// <para>Workorder</para>
    /// <para>编辑工单</para>
    /// </summary>
    public class Response : ResponseBase
    {
        /// <summary>
        /// 新工单。
        /// </summary>
        public Workorder Workorder { get; set; }

    }
}
