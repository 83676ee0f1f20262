/*
 * Records one weld binding of a module_id: the cell_batch_no, the hulian and huiliu components,
 * eqp_id, op and create_time, with workshop, worksite and banci, plus usedFlag, unBindingOP and
 * unBindingTime. The Table attribute maps the class to js_mes.rt_worksite_weld.
 */
namespace Warehouse.Models.mesMysqlModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.rt_worksite_weld")]
    public class rt_worksite_weld
    {
        /// <summary>
        /// module_id and create_time form the composite key, so one module may have several rows as
        /// long as their create_time values differ.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [StringLength(40)]
        public string module_id { get; set; }

        [Required]
        [StringLength(40)]
        public string cell_batch_no { get; set; }

        [Required]
        [StringLength(20)]
        public string hulian_comp { get; set; }

        [Required]
        [StringLength(20)]
        public string huiliu_comp { get; set; }

        [Required]
        [StringLength(20)]
        public string eqp_id { get; set; }

        [Key]
        [Column(Order = 1)]
        public DateTime create_time { get; set; }

        [Required]
        [StringLength(20)]
        public string op { get; set; }

        [StringLength(45)]
        public string workshop { get; set; }

        /// <summary>
        /// usedFlag is stored as a required char column of at most 2 characters.
        /// </summary>
        [Column(TypeName = "char")]
        [Required]
        [StringLength(2)]
        public string usedFlag { get; set; }

        [StringLength(45)]
        public string unBindingOP { get; set; }

        /// <summary>
        /// unBindingTime is nullable and unBindingOP is optional, so either may be null on its own.
        /// </summary>
        public DateTime? unBindingTime { get; set; }

        [StringLength(45)]
        public string worksite { get; set; }

        [StringLength(20)]
        public string banci { get; set; }
    }
}
