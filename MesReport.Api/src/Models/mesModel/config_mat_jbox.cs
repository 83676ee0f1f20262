/*
 * Holds the jbox attributes of one part number. There are five required pairs of id and
 * description (type, spec, terminal, waterproof and wirelength), plus optional trade type and
 * model text.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    public class config_mat_jbox
    {
        [Key]
        [StringLength(20)]
        public string part_nbr { get; set; }

        public short jbox_type_id { get; set; }

        [Required]
        [StringLength(45)]
        public string jbox_type_desc { get; set; }

        public short jbox_spec_id { get; set; }

        /// <summary>
        /// The spec and terminal descriptions allow 100 characters, while the other descriptions
        /// allow 45. Longer text fails validation.
        /// </summary>
        [Required]
        [StringLength(100)]
        public string jbox_spec_desc { get; set; }

        public short jbox_terminal_id { get; set; }

        [Required]
        [StringLength(100)]
        public string jbox_terminal_desc { get; set; }

        public short jbox_waterproof_id { get; set; }

        [Required]
        [StringLength(45)]
        public string jbox_waterproof_desc { get; set; }

        /// <summary>
        /// Each id is a short, so values range from -32768 to 32767.
        /// </summary>
        public short jbox_wirelength_id { get; set; }

        [Required]
        [StringLength(45)]
        public string jbox_wirelength_desc { get; set; }

        [StringLength(45)]
        public string trade_type_desc { get; set; }

        [StringLength(45)]
        public string jbox_model_desc { get; set; }
    }
}
