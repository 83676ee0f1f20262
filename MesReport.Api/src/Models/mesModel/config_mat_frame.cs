/*
 * Holds the frame attributes of one part number. Required pitch_hole and frame_spec pairs of id
 * and description come first, then optional type, trade, color, length and thickness descriptions.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    public class config_mat_frame
    {
        [Key]
        [StringLength(20)]
        public string part_nbr { get; set; }

        public short pitch_hole_id { get; set; }

        [Required]
        [StringLength(45)]
        public string pitch_hole_desc { get; set; }

        public short frame_spec_id { get; set; }

        [Required]
        [StringLength(100)]
        public string frame_spec_desc { get; set; }

        /// <summary>
        /// The fields from here on lack Required, so each may be null and readers must allow for
        /// that.
        /// </summary>
        [StringLength(45)]
        public string frame_type_desc { get; set; }

        [StringLength(45)]
        public string trade_type_desc { get; set; }

        [StringLength(45)]
        public string frame_color_desc { get; set; }

        [StringLength(45)]
        public string frame_length_desc { get; set; }

        [StringLength(45)]
        public string frame_thickness_desc { get; set; }
    }
}
