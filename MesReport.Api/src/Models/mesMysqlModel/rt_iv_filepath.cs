/*
 * Maps rows of js_mes.rt_iv_filepath, which tie a required module_id to a file_path, with an
 * optional creation time and EqpID. ID carries no [Key] and is taken as the key by naming
 * convention.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Warehouse.Models.mesMysqlModel {
    [Table("js_mes.rt_iv_filepath")]
    public class rt_iv_filepath
    {
        public long ID { get; set; }

        [Required]
        [StringLength(20)]
        public string module_id { get; set; }

        [StringLength(145)]
        public string file_path { get; set; }

        public DateTime? CreateTime { get; set; }

        [StringLength(45)]
        public string EqpID { get; set; }
    }
}
