/*
 * Maps each workorder and final_grade pair to one product_code_alt.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    public class config_wo_grdcode
    {
        [Key]
        [Column(Order = 0)]
        [StringLength(45)]
        public string workorder { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(45)]
        public string final_grade { get; set; }

        /// <summary>
        /// This is limited to 20 characters, while config_wo_pwrcode allows 45 for a column of the
        /// same name.
        /// </summary>
        [Required]
        [StringLength(20)]
        public string product_code_alt { get; set; }
    }
}
