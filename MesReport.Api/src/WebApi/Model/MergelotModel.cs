/*
 * Query input with five required strings, a time window, main and passive batch and material type,
 * which must be non-blank, and a work-order list that must only be non-null.
 */
namespace Warehouse.WebApi.Model
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    public class MergelotModel
    {
        [Required]
        public string TestTimeBegin
        { get; set; }

        [Required]
        public string TestTimeEnd
        { get; set; }

        [Required]
        public string MainBatch
        { get; set; }

        [Required]
        public string PassiveBatch
        { get; set; }

        [Required]
        public List<string> WorkOrder
        { get; set; }

        [Required]
        public string MaterialType
        { get; set; }
    }
}
