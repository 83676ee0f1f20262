/*
 * Request model filtered by a test time range, container number, pallet number and work order; all
 * five are required and held as text.
 */
using Apewer;
using One;
using System.ComponentModel.DataAnnotations;

namespace One.MesReport {
    public class LessContainerReportControllerModel {

        [Required]
        public string TestTimeBegin { get; set; }

        [Required]
        public string TestTimeEnd { get; set; }

        [Required]
        public string ContainerNum { get; set; }

        [Required]
        public string PalletNum { get; set; }

        [Required]
        public string WorkOrder { get; set; }

    }
}
