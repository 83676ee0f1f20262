/*
 * Entity mapped to a table named tcontainer with no wh. schema prefix. It sits in the whMS
 * namespace, so it does not clash with the Warehouse.Models tcontainer. It repeats that type's
 * attribute and transport columns under lower-case names and adds billlading, shipmentcarton and
 * shipmenttime.
 */
namespace Warehouse.Models.whMS
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("tcontainer")]
    public class tcontainer
    {
        public long id { get; set; }

        [StringLength(45)]
        public string containerno { get; set; }

        [StringLength(45)]
        public string state { get; set; }

        [StringLength(45)]
        public string powergrade { get; set; }

        [StringLength(45)]
        public string color { get; set; }

        [StringLength(45)]
        public string igrade { get; set; }

        [StringLength(45)]
        public string celltype { get; set; }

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
        /// Corresponds to CustomerNo in the Warehouse.Models tcontainer; many names differ in
        /// spelling or case, so conversion between the two types must map each property by hand.
        /// </summary>
        [StringLength(45)]
        public string customno { get; set; }

        [StringLength(45)]
        public string materialcompany { get; set; }

        [StringLength(45)]
        public string plateno { get; set; }

        [StringLength(45)]
        public string driver { get; set; }

        [StringLength(45)]
        public string driverphone { get; set; }

        [StringLength(45)]
        public string drivertype { get; set; }

        [StringLength(45)]
        public string driveno { get; set; }

        [StringLength(45)]
        public string billlading { get; set; }

        [StringLength(45)]
        public string shipmentcarton { get; set; }

        public int? count { get; set; }

        [StringLength(45)]
        public string shipmentuser { get; set; }

        /// <summary>
        /// With Required, validation rejects a null or empty creator. The non-nullable createtime
        /// below always holds a value, and it is DateTime.MinValue if never set.
        /// </summary>
        [Required]
        [StringLength(45)]
        public string createuser { get; set; }

        public DateTime createtime { get; set; }

        public DateTime? shipmenttime { get; set; }

        public int? islimitconditionflag { get; set; }
    }
}
