/*
 * Maps js_mes.rt_user_ipmapping with user_pc as the single string key, so each user_pc value has
 * at most one row.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.rt_user_ipmapping")]
    public class rt_user_ipmapping
    {
        [System.ComponentModel.DataAnnotations.Key]
        [StringLength(50)]
        public string user_pc { get; set; }

        /// <summary>
        /// Required, so saving a row with a null or empty user_name fails EF validation.
        /// </summary>
        [Required]
        [StringLength(50)]
        public string user_name { get; set; }

        [StringLength(45)]
        public string IpAddress { get; set; }

        public DateTime? LoginTime { get; set; }

        public DateTime? LogoutTime { get; set; }
    }
}
