/*
 * Entity mapped to wh.tstockinlog. One row records a pallet put into storage: the location id, the
 * matched location-condition id, a nullable status, creator and updater audit fields, a remark and
 * an extra v1 column.
 */
namespace Warehouse.Models
{
    using System;
    using System.Data.Entity;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("wh.tstockinlog")]
    public class tstockinlog
    {
        public long id { get; set; }

        [StringLength(45)]
        public string palletno { get; set; }

        /// <summary>
        /// A nullable int like tstoragelocation.id, while the condition id below is a nullable long
        /// like tlocationcondition.id.
        /// </summary>
        public int? storagelocationid { get; set; }

        public long? storagelocationconditionid { get; set; }

        [StringLength(45)]
        public string createuser { get; set; }

        public DateTime? createtime { get; set; }

        /// <summary>
        /// 出库取消状态(自然恢复到正常状态)
        /// </summary>
        public int? status { get; set; }

        [StringLength(45)]
        public string updateuser { get; set; }

        public DateTime? updatetime { get; set; }

        [StringLength(45)]
        public string remark { get; set; }

        [StringLength(45)]
        public string v1 { get; set; }
    }
}
