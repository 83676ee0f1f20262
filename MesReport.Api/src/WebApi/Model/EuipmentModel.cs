using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    /// <summary>
    /// Filter for the equipment report. The time range, workshop, station and machine must all be
    /// non-empty.
    /// </summary>
    public class EuipmentModel
    {
        [Required]
        public string TestTimeBegin { get; set; }

        [Required]
        public string TestTimeEnd { get; set; }

        [Required]
        public string WorkShop { get; set; }

        [Required]
        public string Station { get; set; }

        [Required]
        public string Machine { get; set; }
    }
}
