/*
 * Request model with four required strings, workshop, station, device and begin time, checked
 * through DataAnnotations Required attributes.
 */
using Apewer;
using One;
using System.ComponentModel.DataAnnotations;

namespace One.MesReport {
    public class FirstPassModel {

        [Required]
        public string WorkShop { get; set; }

        [Required]
        public string Station { get; set; }

        [Required]
        public string Device { get; set; }

        [Required]
        public string TestTimeBegin { get; set; }
    }
}
