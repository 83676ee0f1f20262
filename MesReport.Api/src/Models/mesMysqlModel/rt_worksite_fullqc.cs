/*
 * Maps js_mes.rt_worksite_fullqc with module_id as the only key, so there is one row per module.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.rt_worksite_fullqc")]
    public class rt_worksite_fullqc
    {
        [System.ComponentModel.DataAnnotations.Key]
        [StringLength(40)]
        public string module_id { get; set; }

        [Required]
        [StringLength(40)]
        public string eqp_id { get; set; }

        /// <summary>
        /// Required like eqp_id and op, so a row cannot be saved without a Nameplate of at most 40
        /// characters.
        /// </summary>
        [Required]
        [StringLength(40)]
        public string Nameplate { get; set; }

        public DateTime create_time { get; set; }

        [Required]
        [StringLength(20)]
        public string op { get; set; }

        [StringLength(45)]
        public string workshop { get; set; }

        [StringLength(45)]
        public string worksite { get; set; }

        [StringLength(20)]
        public string banci { get; set; }

        /// <summary>
        /// Unlike Nameplate, this is not Required and may be null; it is still limited to 40
        /// characters.
        /// </summary>
        [StringLength(40)]
        public string securitycode { get; set; }
    }
}
