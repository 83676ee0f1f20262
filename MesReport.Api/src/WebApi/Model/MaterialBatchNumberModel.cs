/*
 * Single required list of work orders; only null fails validation, an empty list passes.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    public class MaterialBatchNumberModel
    {
        [Required]
        public List<string> WorkOrder { get; set; }
    }
}
