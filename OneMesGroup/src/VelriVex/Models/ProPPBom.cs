/*
 * Holds a readonly form id and a query request whose FormId defaults to the same literal, with
 * FilterString and FieldKeys null until set.
 */
using System;

namespace One.MesGroup.VelriVex.Models {

    public class PRDPPBOM {
        public readonly string FormId = "PRD_PPBOM";
    }

    public class PPBomBillQUeryRequest {
        public String FormId { get; set; } = "PRD_PPBOM";
        public String FilterString { get; set; }
        public String FieldKeys { get; set; }
    }
}
