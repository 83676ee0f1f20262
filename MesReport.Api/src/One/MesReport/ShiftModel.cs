/*
 * Shift report request with nine required strings; it has the same fields as NewShiftModel, except
 * that WorkOrder is a single string instead of a list.
 */
using Apewer;
using One;
using System.ComponentModel.DataAnnotations;

namespace One.MesReport {
    public class ShiftModel {

        [Required]
        public string WorkTime { get; set; }

        [Required]
        public string WorkClass { get; set; }

        [Required]
        public string WorkOrder { get; set; }

        [Required]
        public string TestTimeBegin { get; set; }

        [Required]
        public string TestTimeEnd { get; set; }

        [Required]
        public string WorkShop { get; set; }
        [Required]
        public string Station { get; set; }
        [Required]
        public string type { get; set; }
        [Required]
        public string mod { get; set; }

    }
}
