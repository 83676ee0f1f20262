/*
 * Query input of five required strings: work time, machine, workshop and a test-time window, each
 * rejected when null, empty or whitespace.
 */
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    public class OnceMoldingRateModel
    {
        [Required]
        public string WorkTime { get; set; }

        [Required]
        public string Machine { get; set; }

        [Required]
        public string WorkShop { get; set; }

        [Required]
        public string TestTimeBegin { get; set; }

        [Required]
        public string TestTimeEnd { get; set; }
    }
}
