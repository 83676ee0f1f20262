/*
 * Query input of work order, serial number and an end and begin time, all required and rejected
 * when blank.
 */
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    public class PackingDetailModel
    {
        [Required]
        public string WorkOrder { get; set; }

        [Required]
        public string SerialNum { get; set; }

        [Required]
        public string EndTime { get; set; }

        [Required]
        public string BeginTime { get; set; }
    }
}
