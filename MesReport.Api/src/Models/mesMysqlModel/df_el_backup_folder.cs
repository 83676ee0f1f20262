/*
 * Maps js_mes.df_el_backup_folder, one row per SourceFolder with its target folder, file count,
 * flag, and creation and backup times.
 */
namespace Warehouse.Models.mesMysqlModel {

    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.df_el_backup_folder")]
    public class df_el_backup_folder {

        [Key]
        [StringLength(200)]
        public string SourceFolder { get; set; }

        [StringLength(200)]
        public string ToFolder { get; set; }

        /// <summary>
        /// FileCount and both times are nullable, so any of them may be absent on a row.
        /// </summary>
        public int? FileCount { get; set; }

        [StringLength(15)]
        public string Flg { get; set; }

        public DateTime? CreateTime { get; set; }

        public DateTime? BackupTime { get; set; }
    }
}
