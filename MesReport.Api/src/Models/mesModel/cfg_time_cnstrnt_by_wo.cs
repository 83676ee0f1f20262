/*
 * Holds the same time-constraint fields as cfg_time_cnstrnt_by_wkstype, but keyed by workorder and
 * wks_type instead of area_code.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public class cfg_time_cnstrnt_by_wo
    {
        /// <summary>
        /// workorder (order 0) and wks_type (order 1) form the composite key, so a work order has
        /// at most one row per wks_type.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [StringLength(45)]
        public string workorder { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(20)]
        public string wks_type { get; set; }

        [Required]
        [StringLength(20)]
        public string constraint_type { get; set; }

        public int constraint_time { get; set; }

        /// <summary>
        /// uom allows 20 characters here against 10 in cfg_time_cnstrnt_by_wkstype.
        /// </summary>
        [Required]
        [StringLength(20)]
        public string uom { get; set; }

        [StringLength(30)]
        public string comments { get; set; }

        [Required]
        [StringLength(5)]
        public string active_flag { get; set; }
    }
}
