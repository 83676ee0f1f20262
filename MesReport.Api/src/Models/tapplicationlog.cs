/*
 * Entity mapped to the wh.tapplicationlog table. Each row records an outbound request for one
 * pallet at one storage location, with creator and updater audit fields and a nullable status.
 */
using Apewer;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace Warehouse.Models
{
    /// <summary>
    /// 申请出库记录
    /// </summary>
    [Table("wh.tapplicationlog")]
    public class tapplicationlog
    {
        public long id { get; set; }

        /// <summary>
        /// StringLength(45) limits the pallet number to 45 characters when the entity is validated.
        /// </summary>
        [StringLength(45)]
        public string palletno { get; set; }

        public int locationid { get; set; }

        [StringLength(45)]
        public string createuser { get; set; }

        public DateTime? createtime { get; set; }

        /// <summary>
        /// 0：正常 1：已出库
        /// </summary>
        public int? status { get; set; }

        [StringLength(45)]
        public string updateuser { get; set; }

        public DateTime? updatetime { get; set; }
    }
}
