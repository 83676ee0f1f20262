/*
 * Batch-rate request with work orders as a List of strings; the other three required strings
 * reject null, empty or whitespace-only values.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    using System.ComponentModel.DataAnnotations;

    public class BatchRateNewModel
    {
        [Required]
        public string WorkShop { get; set; }

        [Required]
        public List<string> WorkOrder { get; set; }

        [Required]
        public string Sales { get; set; }

        [Required]
        public string field { get; set; }

    }
}
