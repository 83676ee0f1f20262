/*
 * Maps js_mes.rt_container_basicinfo: one container keyed by ContainerNo, with state, count,
 * creator, remark, creation time and Patten text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.rt_container_basicinfo")]
    public class rt_container_basicinfo
    {
        [Key]
        [StringLength(45)]
        public string ContainerNo { get; set; }

        [StringLength(15)]
        public string State { get; set; }

        /// <summary>
        /// Count is a nullable int, so an unset count is null rather than 0.
        /// </summary>
        public int? Count { get; set; }

        [StringLength(45)]
        public string CreateUser { get; set; }

        [StringLength(145)]
        public string Remark { get; set; }

        public DateTime? CreateTime { get; set; }

        [StringLength(245)]
        public string Patten { get; set; }
    }
}
