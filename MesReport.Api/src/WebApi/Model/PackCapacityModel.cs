/*
 * Required workshop and sales strings plus a required work-order list, which may be empty but not
 * null.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;


namespace Warehouse.WebApi.Model
{
    public class PackCapacityModel
    {
        [Required]
        public string WorkShop { get; set; }

        [Required]
        public List<string> WorkOrder { get; set; }

        [Required]
        public string Sales { get; set; }
    }
}
