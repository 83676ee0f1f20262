/*
 * Same four fields as WorkorderScheduleModel but with no Required attributes, so any of them may
 * be absent.
 */
using Apewer;
using One;

namespace One.MesReport {
    public class WorkOrderProcessPartModel {

        public string WorkShop { get; set; }

        public string WorkOrder { get; set; }

        public string SaleOrder { get; set; }

        public string TestTimeBegin { get; set; }
    }
}
