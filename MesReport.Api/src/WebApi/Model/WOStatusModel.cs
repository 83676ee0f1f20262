/*
 * The work-order list and Sales are required; WorkOrderEnd, SerialNum and the begin and end times
 * are optional and may be null.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    public class WOStatusModel
    {
        [Required]
        public List<string> WorkOrder { get; set; }

        public string WorkOrderEnd { get; set; }

        [Required]
        public string Sales { get; set; }

        public string SerialNum { get; set; }

        public string BeginTime { get; set; }

        public string EndTime { get; set; }

    }
}
