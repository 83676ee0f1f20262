/*
 * Carries one serial number, which must be non-blank to pass validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    public class PQModel
    {
        [Required]
        public string SerialNum { get; set; }
    }
}
