/*
 * Maps one row of js_mes.rt_rfid_readlog. The long ID is the key by EF convention and is generated
 * by the database.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.rt_rfid_readlog")]
    public class rt_rfid_readlog
    {
        public long ID { get; set; }

        [StringLength(45)]
        public string TagID { get; set; }

        [StringLength(45)]
        public string ModuleID { get; set; }

        public DateTime? CreateTime { get; set; }

        /// <summary>
        /// Limited to 245 characters; PointBuff below allows 345.
        /// </summary>
        [StringLength(245)]
        public string BasicBuff { get; set; }

        [StringLength(345)]
        public string PointBuff { get; set; }
    }
}
