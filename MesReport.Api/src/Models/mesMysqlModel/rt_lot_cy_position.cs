/*
 * Maps rows of js_mes.rt_lot_cy_position. ID is the key by naming convention. Every other column
 * is optional: CreateTime is a nullable DateTime and the rest are text capped at 45 characters.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Warehouse.Models.mesMysqlModel {
    [Table("js_mes.rt_lot_cy_position")]
    public class rt_lot_cy_position
    {
        public long ID { get; set; }

        [StringLength(45)]
        public string ModuleID { get; set; }

        [StringLength(45)]
        public string EqpID { get; set; }

        [StringLength(45)]
        public string BatchNo { get; set; }

        [StringLength(45)]
        public string Position { get; set; }

        public DateTime? CreateTime { get; set; }

        [StringLength(45)]
        public string Flg { get; set; }
    }
}
