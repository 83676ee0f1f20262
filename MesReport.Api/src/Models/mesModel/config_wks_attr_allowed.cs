/*
 * Lists attribute names, each with a required description and an allowed_flag byte, one row per
 * attribute_name.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    public class config_wks_attr_allowed
    {
        [Key]
        [StringLength(30)]
        public string attribute_name { get; set; }

        [Required]
        [StringLength(100)]
        public string attribute_desc { get; set; }

        public byte allowed_flag { get; set; }
    }
}
