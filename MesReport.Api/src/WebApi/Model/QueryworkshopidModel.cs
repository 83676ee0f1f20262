/*
 * One lowercase workshop property, which must be non-blank to validate.
 */
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    public class QueryworkshopidModel
    {
        [Required]
        public string workshop { get; set; }
    }
}
