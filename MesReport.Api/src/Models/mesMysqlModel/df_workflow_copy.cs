/*
 * Maps js_mes.df_workflow_copy with the same columns, keys and limits as df_workflow, so rows can
 * be read from or written to that separate table.
 */
using System;
using System.Web;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.df_workflow_copy")]
    public class df_workflow_copy
    {
        [Key]
        [Column(Order = 0)]
        [StringLength(20)]
        public string flow_id { get; set; }

        [Key]
        [Column(Order = 1)]
        public sbyte flow_id_idx { get; set; }

        [StringLength(20)]
        [Required]
        public string flow_id_name { get; set; }

        /// <summary>
        /// Non-nullable. If it is never set, it holds DateTime.MinValue when saved.
        /// </summary>
        public DateTime create_time { get; set; }

        [StringLength(30)]
        [Required]
        public string op { get; set; }

        [StringLength(45)]
        public string remark { get; set; }
    }
}
