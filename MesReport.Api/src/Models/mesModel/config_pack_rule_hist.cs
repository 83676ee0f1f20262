/*
 * Mirrors every config_pack_rule column as history rows, with a long aiid as the key instead of
 * wks_id. As a result, the same wks_id may appear in any number of rows.
 */
namespace Warehouse.Models.mesModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    public class config_pack_rule_hist
    {
        [Key]
        public long aiid { get; set; }

        /// <summary>
        /// Here wks_id is required but not unique, unlike in config_pack_rule, where it is the key.
        /// </summary>
        [Required]
        [StringLength(20)]
        public string wks_id { get; set; }

        [Required]
        [StringLength(5)]
        public string check_product { get; set; }

        [Required]
        [StringLength(5)]
        public string check_wo { get; set; }

        [Required]
        [StringLength(5)]
        public string check_power { get; set; }

        [Required]
        [StringLength(5)]
        public string check_current { get; set; }

        [Required]
        [StringLength(5)]
        public string check_color { get; set; }

        [Required]
        [StringLength(5)]
        public string check_grade { get; set; }

        [Required]
        [StringLength(5)]
        public string check_so { get; set; }

        /// <summary>
        /// Every length matches config_pack_rule, so a rule's values fit these columns unchanged.
        /// Widening a column on one side only can make copied values fail validation on the other.
        /// </summary>
        [Required]
        [StringLength(10)]
        public string check_glass_supplier { get; set; }

        [Required]
        [StringLength(5)]
        public string check_glass_thickness { get; set; }

        [Required]
        [StringLength(5)]
        public string check_frame_thickness { get; set; }

        [Required]
        [StringLength(5)]
        public string check_jbox_wirelength { get; set; }

        /// <summary>
        /// pack_qty and the audit fields follow the same nullability as in config_pack_rule.
        /// </summary>
        public int pack_qty { get; set; }

        public DateTime? last_update_time { get; set; }

        [Required]
        [StringLength(50)]
        public string last_update_user { get; set; }

        [Required]
        [StringLength(50)]
        public string last_update_machinename { get; set; }
    }
}
