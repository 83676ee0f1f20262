/*
 * Request model for a storage report: twelve required string filters covering workshop, orders,
 * warehouse and location, grades, container, pallet, serial number and a test time range.
 */
using Apewer;
using One;
using System.ComponentModel.DataAnnotations;

namespace One.MesReport {
    public class StorageReportModel {

        [Required]
        public string WorkShop { get; set; }

        [Required]
        public string SaleOrder { get; set; }

        [Required]
        public string WorkOrder { get; set; }

        [Required]
        public string WareHouse { get; set; }

        [Required]
        public string StorageLocation { get; set; }
        [Required]
        public string FinalGrade { get; set; }

        [Required]
        public string PowerGrade { get; set; }

        [Required]
        public string Containerno { get; set; }

        [Required]
        public string Palletno { get; set; }

        [Required]
        public string SerialNum { get; set; }

        /// <summary>
        /// Begin and end times are plain strings, and this model enforces no format.
        /// </summary>
        [Required]
        public string TestTimeBegin { get; set; }

        [Required]
        public string TestTimeEnd { get; set; }
    }
}
