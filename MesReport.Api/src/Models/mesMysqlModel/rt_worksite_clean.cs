/*
 * Maps js_mes.rt_worksite_clean with module_id as the only key, so there is one row per module_id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.rt_worksite_clean")]
    public class rt_worksite_clean
    {
        [System.ComponentModel.DataAnnotations.Key]
        [StringLength(40)]
        public string module_id { get; set; }

        /// <summary>
        /// Required: EF validation rejects a null or empty value, or one longer than 40 characters.
        /// </summary>
        [Required]
        [StringLength(40)]
        public string eqp_id { get; set; }

        /// <summary>
        /// Non-nullable DateTime: if never set, it stays at DateTime.MinValue and is sent as that
        /// value.
        /// </summary>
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
    }
}
