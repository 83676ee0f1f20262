/*
 * Request body of three required strings: workshop, a single work order and sales.
 */
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    public class BatchDataOfCellModel
    {
        [Required]
        public string WorkShop { get; set; }

        [Required]
        public string WorkOrder { get; set; }

        [Required]
        public string Sales { get; set; }
    }
}
