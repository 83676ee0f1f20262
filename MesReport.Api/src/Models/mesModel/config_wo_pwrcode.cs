/*
 * Maps a workorder and a power range to product_code_alt. Because both range limits are key parts,
 * each distinct lower and upper pair within a workorder is its own row.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    public class config_wo_pwrcode
    {
        [Key]
        [Column(Order = 0)]
        [StringLength(45)]
        public string workorder { get; set; }

        /// <summary>
        /// These decimal limits are key parts, so a key lookup must match the stored values
        /// exactly.
        /// </summary>
        [Key]
        [Column(Order = 1)]
        public decimal lower_power { get; set; }

        [Key]
        [Column(Order = 2)]
        public decimal upper_power { get; set; }

        [Required]
        [StringLength(45)]
        public string product_code_alt { get; set; }
    }
}
