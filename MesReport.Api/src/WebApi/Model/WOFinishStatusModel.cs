/*
 * Query input with a required work-order list and four required strings (time window, sales and
 * customer); the strings must be non-blank, the list only non-null.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    using System.ComponentModel.DataAnnotations;
   public class WOFinishStatusModel
    {
        [Required]
        public List<string> WorkOrder { get; set; }

        [Required]
        public string TestTimeBegin { get; set; }

        [Required]
        public string TestTimeEnd { get; set; }

        [Required]
        public string Sales { get; set; }

        [Required]
        public string Customer { get; set; }
    }
}
