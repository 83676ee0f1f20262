/*
 * Maps js_mes.rt_worksite_laminate with module_id as the only key, so there is one row per module.
 * It also holds the required eqp_id and op, a non-nullable create_time and three optional strings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.rt_worksite_laminate")]
    public class rt_worksite_laminate
    {
        [System.ComponentModel.DataAnnotations.Key]
        [StringLength(40)]
        public string module_id { get; set; }

        [Required]
        [StringLength(40)]
        public string eqp_id { get; set; }

        /// <summary>
        /// Non-nullable: an unset value stays DateTime.MinValue.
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
