/*
 * Entity mapped to wh.tstock. One row describes a warehouse by its name, area, type, contact
 * person and phone, address and remark.
 */
namespace Warehouse.Models
{
    using System;
    using System.Data.Entity;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("wh.tstock")]
    public class tstock
    {
        /// <summary>
        /// An int key, the same type as tstoragelocation.stockid.
        /// </summary>
        public int ID { get; set; }

        [StringLength(100)]
        public string Name { get; set; }

        [StringLength(45)]
        public string Area { get; set; }

        [StringLength(45)]
        public string Type { get; set; }

        [StringLength(20)]
        public string Person { get; set; }

        [StringLength(50)]
        public string Phone { get; set; }

        [StringLength(100)]
        public string Address { get; set; }

        [StringLength(500)]
        public string Remark { get; set; }
    }
}
