/*
 * Query input of a required work-order list and six required strings (workshop, station, serial,
 * Time and a test-time window); the strings must be non-blank, the list only non-null.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    public class ProductionStayModel
    {
        [Required]
        public string WorkShop { get; set; }

        [Required]
        public List<string> WorkOrder { get; set; }

        [Required]
        public string Station { get; set; }

        [Required]
        public string SerialNum { get; set; }

        [Required]
        public string Time { get; set; }

        [Required]
        public string TestTimeBegin { get; set; }

        [Required]
        public string TestTimeEnd { get; set; }
    }
}
