/*
 * Describes a power grade group with a required description and area_code, an active_flag, a
 * current_grade_flag and optional current_var text.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    public class config_power_group
    {
        [Key]
        public short power_grade_group_id { get; set; }

        [Required]
        [StringLength(45)]
        public string descriptions { get; set; }

        /// <summary>
        /// Both flags are bytes, not booleans.
        /// </summary>
        public byte active_flag { get; set; }

        public byte current_grade_flag { get; set; }

        [StringLength(10)]
        public string current_var { get; set; }

        [Required]
        [StringLength(10)]
        public string area_code { get; set; }
    }
}
