/*
 * Maps js_mes.config_btn_right, which lists button names with a description for each btn_group.
 */
namespace Warehouse.Models.mesMysqlModel {
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.config_btn_right")]
    public class config_btn_right {

        /// <summary>
        /// The key is the pair (btn_name, btn_group), so one button name can appear in several
        /// groups.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [StringLength(20)]
        public string btn_name { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(45)]
        public string btn_group { get; set; }

        [StringLength(45)]
        public string btn_name_desc { get; set; }
    }
}
