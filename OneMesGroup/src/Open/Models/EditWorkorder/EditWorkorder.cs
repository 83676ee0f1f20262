/*
 * Request carries a workorder code and the field values for an edit; Response returns a Workorder.
 * The field names mirror Workorder, minus its description fields and CreateTime.
 */
using System;

namespace One.MesGroup.Open.Models.EditWorkorder
{
    // ---------- [Request/Response] ----------

    /// <summary>
    /// <para>Workorder</para>
    /// <para>编辑工单</para>
    /// </summary>
    public class Request : RequestBase
    {
        /// <summary>
        /// 工单代码。
        /// </summary>
        public string Code { get; set; }
        public string Id { get; set; }
        public string EntryId { get; set; }
        public string AreaCode { get; set; }
        public string TypeCode { get; set; }
        public string OrderCode { get; set; }
        public string OrderTypeCode { get; set; }
        public string Customer { get; set; }
        public string OEMCustomer { get; set; }
        public string ProductCode { get; set; }
        public string ProductGrade { get; set; }
        /// <summary>
        /// These counts are int while Workorder holds Int64, so copying into Workorder widens
        /// implicitly, but copying back needs an explicit cast that can overflow past int's range.
        /// </summary>
        public int PlanNum { get; set; }
        public int WarnNum { get; set; }
        public int TargetNum { get; set; }
        public string BeginTime { get; set; }
        public string EndTime { get; set; }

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
