/*
 * Request names a workorder by code and carries three int counts; any count left unset is sent as
 * 0.
 */
namespace One.MesGroup.Open.Models.SetWorkorderNum
{
    // ---------- [Request/Response] ----------
    public class Request : RequestBase
    {
        /// <summary>
        /// 工单代码。
        /// </summary>
        public string? Code { get; set; }

        public int PlanNum { get; set; }

        public int WarnNum { get; set; }

        public int TargetNum { get; set; }

    }
}
