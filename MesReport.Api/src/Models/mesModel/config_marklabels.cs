/*
 * Holds mark label definitions, each tied to a required station_type and an active_flag, and keyed
 * by marklabel_id alone.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    public class config_marklabels
    {
        [Key]
        [StringLength(30)]
        public string marklabel_id { get; set; }

        [Required]
        [StringLength(30)]
        public string marklabel_desc { get; set; }

        [Required]
        [StringLength(10)]
        public string station_type { get; set; }

        /// <summary>
        /// This is a byte rather than a bool, so values other than 0 and 1 can be stored.
        /// </summary>
        public byte active_flag { get; set; }
    }
}
