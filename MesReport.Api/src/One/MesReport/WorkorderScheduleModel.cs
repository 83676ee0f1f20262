/*
 * Request model for a work order schedule query, with workshop, work order, sale order and begin
 * time all required strings.
 */
using Apewer;
using One;
using System.ComponentModel.DataAnnotations;

namespace One.MesReport {
    public class WorkorderScheduleModel {

        [Required]
        public string WorkShop { get; set; }

        [Required]
        public string WorkOrder { get; set; }

        [Required]
        public string SaleOrder { get; set; }

        [Required]
        public string TestTimeBegin { get; set; }
    }
}
