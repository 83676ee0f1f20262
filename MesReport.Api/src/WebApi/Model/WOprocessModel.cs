/*
 * Single required work-order list; an empty list passes, null fails validation.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    public class WOprocessModel
    {
        [Required]
        public List<string> WorkOrder { get; set; }
    }
}
