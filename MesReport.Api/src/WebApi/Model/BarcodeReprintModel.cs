/*
 * Request body with a test-time window, a list of work orders and a serial number, all marked
 * required for validation.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    public class BarcodeReprintModel
    {
        [Required]
        public string TestTimeBegin { get; set; }

        [Required]
        public string TestTimeEnd { get; set; }

        [Required]
        public List<string> WorkOrder { get; set; }//工单

        [Required]
        public string SerialNum { get; set; }
    }
}
