/*
 * Required test-time window strings and a work-order list; the list fails validation only when
 * null.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    public class UpshiftRateModel
    {
        [Required]
        public string TestTimeBegin { get; set; }

        [Required]
        public string TestTimeEnd { get; set; }

        [Required]
        public List<string> WorkOrder { get; set; }//工单
    }
}
