/*
 * Lists the supplier codes accepted for each part number, with a product_code and active_flag, one
 * row per part and supplier pair.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    public class config_valid_supplier
    {
        [Key]
        [Column(Order = 0)]
        [StringLength(20)]
        public string part_nbr { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(20)]
        public string supplier_code { get; set; }

        /// <summary>
        /// product_code is outside the key, so each part and supplier pair carries exactly one
        /// product code.
        /// </summary>
        [Required]
        [StringLength(20)]
        public string product_code { get; set; }

        public byte active_flag { get; set; }
    }
}
