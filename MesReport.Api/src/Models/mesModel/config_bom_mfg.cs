/*
 * Holds bill-of-materials rows per work order: the config_bom fields with workorder added as the
 * first column of a three-column key.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public class config_bom_mfg
    {
        /// <summary>
        /// workorder, product_code and bom_part_nbr together form the key, so the same product and
        /// part can appear once for each work order.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [StringLength(45)]
        public string workorder { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(20)]
        public string product_code { get; set; }

        [Key]
        [Column(Order = 2)]
        [StringLength(20)]
        public string bom_part_nbr { get; set; }

        public byte is_primary { get; set; }

        [StringLength(20)]
        public string primary_part { get; set; }


        /// <summary>
        /// process_code is required here but optional in config_bom, so a row copied from
        /// config_bom needs a process_code before it passes validation.
        /// </summary>
        [Required]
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
