/*
 * Two required strings, workshop and station, each rejected when null, empty or whitespace.
 */
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    public class QueryMachineByStatusModel
    {
        [Required]
        public string WorkShop { get; set; }

        [Required]
        public string Station { get; set; }

    }
}
