/*
 * Describes one cell part number. crys_type, busbar_type and cell_color each appear as an id with
 * desc and value text, followed by cell_uop, cell_eff, bonding and size fields and optional
 * descriptions. part_nbr is the sole key.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    public class config_mat_cell
    {
        [Key]
        [StringLength(20)]
        public string part_nbr { get; set; }

        /// <summary>
        /// Each group keeps its id, desc and value side by side, so an update must set all three to
        /// keep them consistent.
        /// </summary>
        public short crys_type_id { get; set; }

        [Required]
        [StringLength(45)]
        public string crys_type_desc { get; set; }

        [Required]
        [StringLength(45)]
        public string crys_type_value { get; set; }

        public short busbar_type_id { get; set; }

        [Required]
        [StringLength(45)]
        public string busbar_type_desc { get; set; }

        [Required]
        [StringLength(45)]
        public string busbar_type_value { get; set; }

        public short cell_color_id { get; set; }

        [Required]
        [StringLength(45)]
        public string cell_color_desc { get; set; }

        [Required]
        [StringLength(45)]
        public string cell_color_value { get; set; }

        [Required]
        [StringLength(20)]
        public string cell_uop { get; set; }

        /// <summary>
        /// cell_uop and cell_eff are text, so they compare as strings: "9.5" sorts after "10.2".
        /// </summary>
        [Required]
        [StringLength(20)]
        public string cell_eff { get; set; }

        /// <summary>
        /// is_bond is a byte and bonded_code is required text, and nothing in this class ties one
        /// to the other.
        /// </summary>
        public byte is_bond { get; set; }

        [Required]
        [StringLength(20)]
        public string bonded_code { get; set; }

        [Required]
        [StringLength(20)]
        public string cell_size { get; set; }

        [StringLength(45)]
        public string chamfer_type_desc { get; set; }

        [StringLength(45)]
        public string cell_finger_desc { get; set; }

        [StringLength(45)]
        public string circuit_type_desc { get; set; }

        [StringLength(45)]
        public string pid_type_desc { get; set; }

        [StringLength(45)]
        public string cell_type_desc { get; set; }
    }
}
