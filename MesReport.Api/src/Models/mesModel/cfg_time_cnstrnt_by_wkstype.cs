/*
 * Holds one time constraint for each area_code and wks_type pair: its constraint_type, a
 * constraint_time amount in the unit named by uom, an optional comment and an active_flag string.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    

    public class cfg_time_cnstrnt_by_wkstype
    {
        /// <summary>
        /// The two Column Order values make area_code, then wks_type, a composite key, so one area
        /// may list many wks_type values but each pair only once.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [StringLength(10)]
        public string area_code { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(20)]
        public string wks_type { get; set; }

        [Required]
        [StringLength(20)]
        public string constraint_type { get; set; }

        public int constraint_time { get; set; }

        [Required]
        [StringLength(10)]
        public string uom { get; set; }

        [StringLength(30)]
        public string comments { get; set; }

        [Required]
        [StringLength(5)]
        public string active_flag { get; set; }
    }
}
