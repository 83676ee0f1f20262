/*
 * Same shape as the other bill query models: a readonly form id, plus a query request whose FormId
 * defaults to the same literal and whose filter and field keys stay null until set.
 */
using System;

namespace One.MesGroup.VelriVex.Models {

    /// <summary>
    /// 生产领料单
    /// </summary>
    public class PickMtrl {
        public readonly string FormId = "PRD_PickMtrl";
    }

    /// <summary>
    /// 生产领料单-查询
    /// </summary>
    public class PickMtrlBillQUeryRequest {
        public string FormId { get; set; } = "PRD_PickMtrl";
        public String FilterString { get; set; }
        public String FieldKeys { get; set; }
    }
}
