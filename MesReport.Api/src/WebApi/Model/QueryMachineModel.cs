/*
 * Carries one workshop string, which must be non-blank.
 */
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    public class QueryMachineModel
    {
        [Required]
        public string WorkShop { get; set; }
    }
}
