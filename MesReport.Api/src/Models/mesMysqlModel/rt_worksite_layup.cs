/*
 * Records, for one module_id, the eqp_id, the glass, tpt and eva components with their
 * descriptions, the create_time, op, workshop, worksite and banci. The Table attribute maps the
 * class to rt_worksite_layup in js_mes.
 */
namespace Warehouse.Models.mesMysqlModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.rt_worksite_layup")]
    public class rt_worksite_layup
    {
        /// <summary>
        /// module_id alone is the key, so each module has one row here, unlike rt_worksite_weld,
        /// where create_time is part of the key.
        /// </summary>
        [Key]
        [StringLength(40)]
        public string module_id { get; set; }

        [Required]
        [StringLength(40)]
        public string eqp_id { get; set; }

        [StringLength(40)]
        public string glass_comp { get; set; }

        [StringLength(40)]
        public string tpt_comp { get; set; }

        [StringLength(40)]
        public string eva_comp { get; set; }

        [StringLength(40)]
        public string glass_desc { get; set; }

        [StringLength(40)]
        public string tpt_desc { get; set; }

        [StringLength(40)]
        public string eva_desc { get; set; }

        /// <summary>
        /// create_time is a non-nullable DateTime, so an unset value reads as DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime create_time { get; set; }

        [Required]
        [StringLength(20)]
        public string op { get; set; }

        [StringLength(45)]
        public string workshop { get; set; }

        [StringLength(45)]
        public string worksite { get; set; }

        [StringLength(20)]
        public string banci { get; set; }
    }
}
