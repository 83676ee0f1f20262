/*
 * Request and response shapes for adding a work order through the open interface, with its BOM
 * lines sent in the same request.
 */
using System.Collections.Generic;

namespace One.MesGroup.Open.Models.AddWorkorder
{
    // ---------- [Request/Response] ----------

    public class Request : RequestBase
    {
        public string Code { get; set; }
        public string Id { get; set; }
        public string EntryId { get; set; }
        public string Profile { get; set; }
        public string AreaCode { get; set; }
        public string TypeCode { get; set; }
        public string OrderCode { get; set; }
        public string OrderTypeCode { get; set; }
        public string Customer { get; set; }
        public string OEMCustomer { get; set; }
        public string ProductCode { get; set; }
        public string ProductGrade { get; set; }
        /// <summary>
        /// PlanNum, WarnNum and TargetNum are int here, while New_WorkOrder_info holds plan_qty,
        /// warnning_qty and target_qty as long, so every value here fits there.
        /// </summary>
        public int PlanNum { get; set; }
        public int WarnNum { get; set; }
        public int TargetNum { get; set; }
        /// <summary>
        /// BeginTime and EndTime are plain strings; this type does not check their format.
        /// </summary>
        public string BeginTime { get; set; }
        public string EndTime { get; set; }

        /// <summary>
        /// 工单 BOM。
        /// </summary>
        public List<ConfigBomMfg> bom { get; set; }

    }

    public class Response : ResponseBase
    {
        public Workorder Workorder { get; set; }

    }
}
