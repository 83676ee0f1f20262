/*
 * Carries three strings, each marked Required, so DataAnnotations validation rejects a request
 * when any of them is null, empty or whitespace only.
 */
namespace Warehouse.WebApi.Model
{
    public class DianziModel
    {
        [System.ComponentModel.DataAnnotations.Required]
        public string SerialNum { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        public string Path { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        public string ProcessCode { get; set; }

    }
}
