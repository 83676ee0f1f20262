/*
 * Maps js_mes.df_config_data: column definitions for each DATAID, each with English and local
 * display names, a sequence, an optional formula, a column type and a remark.
 */
namespace Warehouse.Models.mesMysqlModel {
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.df_config_data")]
    public class df_config_data {

        /// <summary>
        /// DATAID and ENGDISPLAYNAME together form the key, so one DATAID can hold many entries as
        /// long as their English names differ.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [StringLength(100)]
        public string DATAID { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(40)]
        public string ENGDISPLAYNAME { get; set; }

        [StringLength(40)]
        public string LOCALDISPLAYNAME { get; set; }

        /// <summary>
        /// Required, but stored as a string, so sorting by SEQUENCE is textual unless the value is
        /// converted first.
        /// </summary>
        [Required]
        [StringLength(3)]
        public string SEQUENCE { get; set; }

        [StringLength(50)]
        public string FORMULA { get; set; }

        [Required]
        [StringLength(64)]
        public string COLLUMNTYPE { get; set; }

        [StringLength(255)]
        public string REMARK { get; set; }
    }
}
