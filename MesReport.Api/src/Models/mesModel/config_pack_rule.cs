/*
 * Holds the packing rule of one wks_id. It has eleven check_* settings, a pack_qty, and the user
 * and machine name of the last update. wks_id is the key, so a workstation has at most one rule.
 */
namespace Warehouse.Models.mesModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    public class config_pack_rule
    {
        [Key]
        [StringLength(20)]
        public string wks_id { get; set; }

        /// <summary>
        /// Each check_* setting is required text of up to 5 characters, except
        /// check_glass_supplier, which allows 10.
        /// </summary>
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
        /// pack_qty is a plain int with no range attribute, so zero or negative values are not
        /// blocked here.
        /// </summary>
        public int pack_qty { get; set; }

        /// <summary>
        /// last_update_time is nullable while the user and machine name are required, so a row can
        /// name an updater but carry no time.
        /// </summary>
        public DateTime? last_update_time { get; set; }

        [Required]
        [StringLength(50)]
        public string last_update_user { get; set; }

        [Required]
        [StringLength(50)]
        public string last_update_machinename { get; set; }
    }
}
