/*
 * Three required strings, workshop, one work order and sales, none of which may be blank.
 */
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    public class SuppliesConsumedModel
    {
        [Required]
        public string WorkShop { get; set; }

        [Required]
        public string WorkOrder { get; set; }

        [Required]
        public string Sales { get; set; }
    }
}
