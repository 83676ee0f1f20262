/*
 * Holds glass descriptions for one part number. Every column except part_nbr is optional text and
 * may be null.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    public class config_mat_glass
    {
        [Key]
        [StringLength(20)]
        public string part_nbr { get; set; }

        [StringLength(45)]
        public string glass_type_desc { get; set; }

        [StringLength(45)]
        public string trade_type_desc { get; set; }

        /// <summary>
        /// Length, width and thickness are descriptions, not numbers, so they must be parsed before
        /// any numeric comparison.
        /// </summary>
        [StringLength(45)]
        public string glass_length_desc { get; set; }

        [StringLength(45)]
        public string glass_width_desc { get; set; }

        [StringLength(45)]
        public string glass_thickness_desc { get; set; }
    }
}
