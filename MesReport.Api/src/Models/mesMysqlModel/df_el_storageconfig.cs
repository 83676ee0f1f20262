/*
 * Maps js_mes.df_el_storageconfig, one row per Step with a storage path, credentials, the name of
 * a table to insert into, and flags.
 */
namespace Warehouse.Models.mesMysqlModel {
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.df_el_storageconfig")]
    public class df_el_storageconfig {

        [Key]
        [StringLength(50)]
        public string Step { get; set; }

        [Required]
        [StringLength(150)]
        public string StoragePath { get; set; }

        [Required]
        [StringLength(45)]
        public string UserName { get; set; }

        /// <summary>
        /// Unlike UserName, PassWord is not required and may be null.
        /// </summary>
        [StringLength(45)]
        public string PassWord { get; set; }

        [Required]
        [StringLength(45)]
        public string InsertTableName { get; set; }

        /// <summary>
        /// A required single-character flag stored as a string.
        /// </summary>
        [Required]
        [StringLength(1)]
        public string Enabled { get; set; }

        [StringLength(1)]
        public string IsCheckGradeFlg { get; set; }
    }
}
