/*
 * Maps one row of js_mes.rt_processpic_info, with an int ID key that EF convention makes
 * database-generated.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.rt_processpic_info")]
    public class rt_processpic_info
    {
        public int ID { get; set; }

        [StringLength(45)]
        public string ProduceNotice { get; set; }

        [StringLength(45)]
        public string Station { get; set; }

        [StringLength(45)]
        public string ProcessPicID { get; set; }

        [StringLength(145)]
        public string SavePath { get; set; }

        /// <summary>
        /// Nullable long, so file lengths beyond the int range fit, and a row may have no length at
        /// all.
        /// </summary>
        public long? PicFileLength { get; set; }

        [StringLength(45)]
        public string UserID { get; set; }

        public DateTime? CreateTime { get; set; }

        [StringLength(145)]
        public string Remark { get; set; }
    }
}
