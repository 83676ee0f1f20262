/*
 * Maps one row of js_mes.rt_rfid_writedlog. The long ID is the key by EF convention and is
 * generated by the database.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.rt_rfid_writedlog")]
    public class rt_rfid_writedlog
    {
        public long ID { get; set; }

        [StringLength(45)]
        public string TagID { get; set; }

        [StringLength(45)]
        public string ModuleID { get; set; }

        public DateTime? CreateTime { get; set; }

        /// <summary>
        /// Same limits as in rt_rfid_readlog: 245 characters here and 345 for PointBuff.
        /// </summary>
        [StringLength(245)]
        public string BasicBuff { get; set; }

        [StringLength(345)]
        public string PointBuff { get; set; }
    }
}
