/*
 * Lists bill-of-materials parts per product_code. Each row gives a bom_part_nbr, whether it is
 * primary, its primary_part and process_code, the serial_requirement quantity in uom units, its
 * part type and an optional lost_ratio.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public class config_bom
    {
        /// <summary>
        /// product_code and bom_part_nbr together form the key, so a part appears at most once per
        /// product.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [StringLength(20)]
        public string product_code { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(20)]
        public string bom_part_nbr { get; set; }

        /// <summary>
        /// is_primary is stored as a byte, so it must be read as a number rather than as a bool.
        /// </summary>
        public byte is_primary { get; set; }

        [StringLength(20)]
        public string primary_part { get; set; }

        [StringLength(20)]
        public string process_code { get; set; }

        public decimal serial_requirement { get; set; }

        [Required]
        [StringLength(10)]
        public string uom { get; set; }

        [Required]
        [StringLength(20)]
        public string part_type { get; set; }

        [Required]
        [StringLength(45)]
        public string part_type_desc { get; set; }

        public decimal? lost_ratio { get; set; }
    }
}
