/*
 * Records an idle_flag per wks_id, together with the last update time and user plus an optional
 * username and ip.
 */
namespace Warehouse.Models.mesModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    public class config_workstation_idle
    {
        [Key]
        [StringLength(20)]
        public string wks_id { get; set; }

        public byte idle_flag { get; set; }

        /// <summary>
        /// last_update is non-nullable, so an unset value is DateTime.MinValue.
        /// </summary>
        public DateTime last_update { get; set; }

        [Required]
        [StringLength(45)]
        public string last_user { get; set; }

        [StringLength(45)]
        public string username { get; set; }

        [StringLength(45)]
        public string ip { get; set; }
    }
}
