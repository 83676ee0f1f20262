/*
 * Maps js_mes.rt_worksite_frame with module_id as the only key, so there is one row per module. It
 * holds several optional component and description strings of up to 40 or 45 characters.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.rt_worksite_frame")]
    public class rt_worksite_frame
    {
        [System.ComponentModel.DataAnnotations.Key]
        [StringLength(40)]
        public string module_id { get; set; }

        [Required]
        [StringLength(40)]
        public string eqp_id { get; set; }

        /// <summary>
        /// Optional: without Required, null is allowed, but a value over 40 characters fails EF
        /// validation on save.
        /// </summary>
        [StringLength(40)]
        public string jobx_comp { get; set; }

        [StringLength(40)]
        public string frame_comp { get; set; }

        [StringLength(40)]
        public string glue_comp { get; set; }

        [StringLength(40)]
        public string jbox_desc { get; set; }

        [StringLength(40)]
        public string frame_desc { get; set; }

        [StringLength(40)]
        public string glue_desc { get; set; }

        /// <summary>
        /// Non-nullable, so an unset value stays DateTime.MinValue.
        /// </summary>
        public DateTime create_time { get; set; }

        /// <summary>
        /// Required, along with eqp_id; these are the only two strings in this entity that must be
        /// non-empty.
        /// </summary>
        [Required]
        [StringLength(20)]
        public string op { get; set; }

        [StringLength(45)]
        public string workshop { get; set; }

        [StringLength(45)]
        public string frame_glue_comp { get; set; }

        [StringLength(45)]
        public string frame_glue_desc { get; set; }

        [StringLength(45)]
        public string worksite { get; set; }

        [StringLength(20)]
        public string banci { get; set; }
    }
}
