/*
 * Describes one part number's bks type, spec, thickness and width, plus optional trade type and
 * color text. part_nbr is the only key, so a part has at most one row.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    public class config_mat_bks
    {
        [Key]
        [StringLength(20)]
        public string part_nbr { get; set; }

        public short bks_type_id { get; set; }

        [Required]
        [StringLength(100)]
        public string bks_type_desc { get; set; }

        /// <summary>
        /// Thickness and width are stored as text, so they sort as strings: "10" comes before "9".
        /// </summary>
        [Required]
        [StringLength(20)]
        public string bks_thickness { get; set; }

        public short bks_spec_id { get; set; }

        [Required]
        [StringLength(100)]
        public string bks_spec { get; set; }

        [Required]
        [StringLength(20)]
        public string bks_width { get; set; }

        [StringLength(45)]
        public string trade_type_desc { get; set; }

        [StringLength(45)]
        public string bks_color_desc { get; set; }
    }
}
