/*
 * Holds the same bill-of-materials row shape as config_bom, but keyed by bom_id instead of
 * product_code and without process_code.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public class config_bom_id
    {
        [Key]
        [Column(Order = 0)]
        [StringLength(20)]
        public string bom_id { get; set; }

        /// <summary>
        /// bom_id with bom_part_nbr is the composite key. Part numbers here allow 40 characters
        /// against 20 in config_bom, so values copied into config_bom can exceed its limit.
        /// </summary>
        [Key]
        [Column(Order = 1)]
        [StringLength(40)]
        public string bom_part_nbr { get; set; }

        public byte is_primary { get; set; }

        [StringLength(40)]
        public string primary_part { get; set; }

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

        /// <summary>
        /// lost_ratio is nullable while serial_requirement is not, so only the ratio may be absent.
        /// </summary>
        public decimal? lost_ratio { get; set; }
    }
}
