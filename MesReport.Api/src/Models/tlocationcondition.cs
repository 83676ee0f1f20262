/*
 * Entity mapped to wh.tlocationcondition. One row ties a storage location id to a set of product
 * attribute values named like the columns of wh.tcontainer, plus a one-character enable flag and
 * creator fields. The location id is a long, while tstoragelocation.id is an int, so joins between
 * the two convert types.
 */
namespace Warehouse.Models
{
    using System;
    using System.Data.Entity;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// 储位和等级关系的表
    /// </summary>
    [Table("wh.tlocationcondition")]
    public class tlocationcondition
    {
        public long id { get; set; }

        /// <summary>
        /// 储位编号
        /// </summary>
        public long storagelocationid { get; set; }

        /// <summary>
        /// 功率等级 如果是太阳能片等级编码，比如 5.22-
        /// </summary>
        [StringLength(45)]
        public string powergrade { get; set; }

        /// <summary>
        /// 颜色
        /// </summary>
        [StringLength(45)]
        public string color { get; set; }

        /// <summary>
        /// 电流等级
        /// </summary>
        [StringLength(45)]
        public string igrade { get; set; }

        /// <summary>
        /// 太阳能片类型
        /// </summary>
        [StringLength(45)]
        public string celltype { get; set; }

        /// <summary>
        /// This column and those below it through modulespec have no comments of their own; each is
        /// a string of up to 45 characters and carries the same name as its tcontainer column.
        /// </summary>
        [StringLength(45)]
        public string finalgrade { get; set; }

        [StringLength(45)]
        public string cellqty { get; set; }

        [StringLength(45)]
        public string frame { get; set; }

        [StringLength(45)]
        public string jbox { get; set; }

        [StringLength(45)]
        public string bartype { get; set; }

        [StringLength(45)]
        public string modulespec { get; set; }

        /// <summary>
        /// 储位是否启用 0：不启用 1:启用
        /// </summary>
        [StringLength(1)]
        public string status { get; set; }

        /// <summary>
        /// Creator and creation time are audit fields; createtime is nullable, so a row can be
        /// saved without it.
        /// </summary>
        [StringLength(45)]
        public string createuser { get; set; }

        public DateTime? createtime { get; set; }
    }
}
