/*
 * Batch-rate request taking work orders as a string array; [Required] on the array rejects only
 * null, so an empty array passes.
 */
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    using System.ComponentModel.DataAnnotations;

    public class BatchRateModelnew
    {
        [Required]
        public string WorkShop { get; set; }

        [Required]
        public string[] WorkOrder { get; set; }

        [Required]
        public string Sales { get; set; }

        [Required]
        public string field { get; set; }


    }
}
