/*
 * Report query with seven required non-blank strings, the single WorkOrder among them; WorkClass
 * alone is optional and may be null.
 */
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    public class ProductionReportModel
    {
        [Required]
        public string WorkOrder { get; set; }

        [Required]
        public string WorkTime { get; set; }

        public string WorkClass { get; set; }

        [Required]
        public string TestTimeBegin { get; set; }

        [Required]
        public string TestTimeEnd { get; set; }

        [Required]
        public string WorkShop { get; set; }

        [Required]
        public string Sales { get; set; }

        [Required]
        public string Station { get; set; }
    }
}
