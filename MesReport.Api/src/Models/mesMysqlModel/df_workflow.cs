/*
 * Maps one row of js_mes.df_workflow, keyed by flow_id and the small integer flow_id_idx. Each row
 * holds a required flow_id_name and op.
 */
using System;
using System.Web;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.df_workflow")]
    public class df_workflow
    {
        [Key]
        [Column(Order = 0)]
        [StringLength(20)]
        public string flow_id { get; set; }

        /// <summary>
        /// Declared as sbyte, so the index can only range from -128 to 127.
        /// </summary>
        [Key]
        [Column(Order = 1)]
        public sbyte flow_id_idx { get; set; }

        [StringLength(20)]
        [Required]
        public string flow_id_name { get; set; }

        /// <summary>
        /// Non-nullable, so an unset value is saved as DateTime.MinValue.
        /// </summary>
        public DateTime create_time { get; set; }

        [StringLength(30)]
        [Required]
        public string op { get; set; }

        [StringLength(45)]
        public string remark { get; set; }

    }
}
