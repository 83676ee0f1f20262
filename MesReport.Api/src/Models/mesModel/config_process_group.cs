/*
 * Names a process group with a required description, a code and an active_flag, keyed by
 * process_group_id alone.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    public class config_process_group
    {
        /// <summary>
        /// Unlike in config_process, this key carries no DatabaseGenerated attribute.
        /// </summary>
        [Key]
        public short process_group_id { get; set; }

        [Required]
        [StringLength(45)]
        public string descriptions { get; set; }

        [Required]
        [StringLength(45)]
        public string process_group_code { get; set; }

        public byte active_flag { get; set; }
    }
}
