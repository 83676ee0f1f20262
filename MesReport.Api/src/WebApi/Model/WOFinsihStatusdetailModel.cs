/*
 * Six required strings: work order, test-time window, sales, customer and grade; validation
 * rejects any of them that is null, empty or whitespace.
 */
namespace Warehouse.WebApi.Model
{
    using System.ComponentModel.DataAnnotations;
    public class WOFinsihStatusdetailModel
    {
        [Required]
        public string WorkOrder { get; set; }

        [Required]
        public string TestTimeBegin { get; set; }

        [Required]
        public string TestTimeEnd { get; set; }

        [Required]
        public string Sales { get; set; }

        [Required]
        public string Customer { get; set; }

        [Required]
        public string Grade { get; set; }
    }
}
