/*
 * Holds a required LineName and LineValue pair, both text of up to 20 characters.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    public class config_yield
    {
        [Required]
        [StringLength(20)]
        public string LineName { get; set; }

        [Required]
        [StringLength(20)]
        public string LineValue { get; set; }
    }
}
