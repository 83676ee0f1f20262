/*
 * Holds the eva attributes of one part number: a required thickness and width, a type id with its
 * description, and an optional trade type.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    public class config_mat_eva
    {
        [Key]
        [StringLength(20)]
        public string part_nbr { get; set; }

        /// <summary>
        /// Thickness and width are text, not numbers, so numeric checks need parsing first.
        /// </summary>
        [Required]
        [StringLength(20)]
        public string eva_thickness { get; set; }

        public short eva_type_id { get; set; }

        [Required]
        [StringLength(100)]
        public string eva_type_desc { get; set; }

        [Required]
        [StringLength(20)]
        public string eva_width { get; set; }

        [StringLength(45)]
        public string trade_type_desc { get; set; }
    }
}
