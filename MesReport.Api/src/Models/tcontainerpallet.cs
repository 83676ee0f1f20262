/*
 * Entity mapped to wh.tcontainerpallet. Each row pairs a container number with a pallet number and
 * records the creator, time and status.
 */
namespace Warehouse.Models
{
    using System;
    using System.Data.Entity;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("wh.tcontainerpallet")]
    public class tcontainerpallet
    {
        public long id { get; set; }

        [StringLength(45)]
        public string ContainerNo { get; set; }

        [StringLength(45)]
        public string palletno { get; set; }

        [StringLength(45)]
        public string createuser { get; set; }

        public DateTime? createtime { get; set; }

        /// <summary>
        /// Status here is a string of up to 20 characters, unlike the nullable int status in the
        /// log tables.
        /// </summary>
        [StringLength(20)]
        public string status { get; set; }
    }
}
