/*
 * Maps one row of the js_mes.rt_module_audithistory table for Entity Framework. Every value is
 * held as a string, including Create_Date and ModifyTimes. Seven columns together form the primary
 * key, in the order their Column attributes give, so a row is found or updated only by matching
 * all seven.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.rt_module_audithistory")]
    public class rt_module_audithistory
    {
        /// <summary>
        /// Key order 0. EF6 needs a Column Order on each part of a composite key to match key
        /// values passed to Find, and rejects the model without it.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        [Column(Order = 0)]
        [StringLength(55)]
        public string Module_ID { get; set; }

        [System.ComponentModel.DataAnnotations.Key]
        [Column(Order = 1)]
        [StringLength(20)]
        public string ReasonCodeID { get; set; }

        [System.ComponentModel.DataAnnotations.Key]
        [Column(Order = 2)]
        [StringLength(20)]
        public string StepID { get; set; }

        [System.ComponentModel.DataAnnotations.Key]
        [Column(Order = 3)]
        [StringLength(20)]
        public string Classification { get; set; }

        [System.ComponentModel.DataAnnotations.Key]
        [Column(Order = 4)]
        [StringLength(20)]
        public string Description { get; set; }

        [StringLength(20)]
        public string UserComment { get; set; }

        [StringLength(20)]
        public string Module_Grade { get; set; }

        [StringLength(20)]
        public string Status { get; set; }

        /// <summary>
        /// Create_Date is a string key part, so two rows whose date text differs in any way are
        /// distinct keys.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        [Column(Order = 5)]
        [StringLength(45)]
        public string Create_Date { get; set; }

        [System.ComponentModel.DataAnnotations.Key]
        [Column(Order = 6)]
        [StringLength(20)]
        public string OP_ID { get; set; }

        [StringLength(45)]
        public string ModifyTimes { get; set; }

        [StringLength(45)]
        public string StepName { get; set; }
    }

}
