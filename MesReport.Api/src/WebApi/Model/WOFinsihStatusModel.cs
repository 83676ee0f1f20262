/*
 * Five required strings, one work order, a begin and end test time, sales and customer, each
 * rejected when null, empty or whitespace.
 */
namespace Warehouse.WebApi.Model
{
    using System.ComponentModel.DataAnnotations;
    public class WOFinsihStatusModel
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
    }
}
