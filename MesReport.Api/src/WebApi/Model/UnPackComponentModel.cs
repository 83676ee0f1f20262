/*
 * Required workshop and sales strings and a required work-order list that passes validation even
 * when empty.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;


namespace Warehouse.WebApi.Model
{
    public class UnPackComponentModel
    {
        [Required]
        public string WorkShop { get; set; }

        [Required]
        public List<string> WorkOrder { get; set; }

        [Required]
        public string Sales { get; set; }
    }
}
