/*
 * Five required strings: workshop, one work order, sales and a work-time begin and end, each
 * rejected when null, empty or whitespace.
 */
using System.ComponentModel.DataAnnotations;
namespace Warehouse.WebApi.Model
{
    public class WorkOrderBatchModel
    {
        [Required]
        public string WorkShop { get; set; }

        [Required]
        public string WorkOrder { get; set; }

        [Required]
        public string Sales { get; set; }

        [Required]
        public string WorkTimeBegin { get; set; }

        [Required]
        public string WorkTimeEnd { get; set; }
        
    }
}
