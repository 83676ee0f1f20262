/*
 * Holds one product_code with its family, process group, and cell and module attributes. Each
 * attribute is kept as an id with desc and value text. There are also cell_qty, mod_weight,
 * fg_code and creation and update audit fields.
 */
namespace Warehouse.Models.mesModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    public class config_products
    {
        [Key]
        [StringLength(20)]
        public string product_code { get; set; }

        [Required]
        [StringLength(20)]
        public string family_code { get; set; }

        /// <summary>
        /// config_product_process also stores process_group_id per product and area, while this
        /// column holds one value per product.
        /// </summary>
        public short process_group_id { get; set; }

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

        /// <summary>
        /// cell_qty is a byte, so it holds 0 to 255.
        /// </summary>
        public byte cell_qty { get; set; }

        public short cell_color_id { get; set; }

        [Required]
        [StringLength(45)]
        public string cell_color_desc { get; set; }

        [Required]
        [StringLength(45)]
        public string cell_color_value { get; set; }

        public short mod_spec_id { get; set; }

        [Required]
        [StringLength(100)]
        public string mod_spec_desc { get; set; }

        [Required]
        [StringLength(45)]
        public string mod_spec_value { get; set; }

        /// <summary>
        /// mod_weight is text, so it must be parsed before any numeric sum or comparison.
        /// </summary>
        [Required]
        [StringLength(20)]
        public string mod_weight { get; set; }

        [Required]
        [StringLength(20)]
        public string fg_code { get; set; }

        /// <summary>
        /// create_date and last_update are non-nullable DateTime, so an unset value is
        /// DateTime.MinValue, not null.
        /// </summary>
        public DateTime create_date { get; set; }

        public DateTime last_update { get; set; }

        [Required]
        [StringLength(20)]
        public string last_update_user { get; set; }

        /// <summary>
        /// process_type and feature_code are short ids, each paired with desc and value columns
        /// like the other attribute groups.
        /// </summary>
        public short process_type { get; set; }

        [Required]
        [StringLength(45)]
        public string process_type_desc { get; set; }

        [Required]
        [StringLength(45)]
        public string process_type_value { get; set; }

        public short feature_code { get; set; }

        [Required]
        [StringLength(45)]
        public string feature_code_desc { get; set; }

        [Required]
        [StringLength(45)]
        public string feature_code_value { get; set; }
    }
}
