/*
 * Request with required workshop, single work order and sales strings, plus an optional test-time
 * window whose camel-case properties may be null.
 */
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    public class DayPackCompleteModel
    {
        [Required]
        public string WorkShop { get; set; }

        [Required]
        public string WorkOrder { get; set; }

        [Required]
        public string Sales { get; set; }


        public string testTimeBegin { get; set; }

        public string testTimeEnd { get; set; }
    }
}
