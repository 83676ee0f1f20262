/*
 * Request body of four required strings, including a single work order and a lowercase field
 * value, each rejected when null, empty or whitespace.
 */
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    using System.ComponentModel.DataAnnotations;

    public class BatchRateModel
    {
        [Required]
        public string WorkShop { get; set; }

        [Required]
        public string WorkOrder { get; set; }

        [Required]
        public string Sales { get; set; }

        [Required]
        public string field { get; set; }

    }
}
