/*
 * Request with required workshop and sales strings and a required work-order list that may be
 * empty; the test-time window is optional.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;


namespace Warehouse.WebApi.Model
{
    public class DayPackCompleteNewModel
    {
        [Required]
        public string WorkShop { get; set; }

        [Required]
        public List<string> WorkOrder { get; set; }

        [Required]
        public string Sales { get; set; }


        public string testTimeBegin { get; set; }

        public string testTimeEnd { get; set; }
    }
}
