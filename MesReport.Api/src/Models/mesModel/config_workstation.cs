/*
 * Describes a wks_id with its description, process code, area, line, work cell, optional sub line
 * and active_flag.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    public class config_workstation
    {
        [Key]
        [StringLength(20)]
        public string wks_id { get; set; }

        [Required]
        [StringLength(20)]
        public string wks_desc { get; set; }

        [Required]
        [StringLength(20)]
        public string process_code { get; set; }

        [Required]
        [StringLength(10)]
        public string area_code { get; set; }

        [Required]
        [StringLength(10)]
        public string line_id { get; set; }

        /// <summary>
        /// work_cell_id allows only 5 characters, fewer than the other location codes.
        /// </summary>
        [Required]
        [StringLength(5)]
        public string work_cell_id { get; set; }

        /// <summary>
        /// sub_line_id lacks Required, so it may be null.
        /// </summary>
        [StringLength(10)]
        public string sub_line_id { get; set; }

        public byte active_flag { get; set; }
    }
}
