/*
 * Maps js_mes.config_btn_user, which assigns users to button groups and is keyed by (btn_group,
 * user_id).
 */
namespace Warehouse.Models.mesMysqlModel {
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.config_btn_user")]
    public class config_btn_user {

        [Key]
        [Column(Order = 0)]
        [StringLength(20)]
        public string btn_group { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(45)]
        public string user_id { get; set; }

        [StringLength(45)]
        public string user_name { get; set; }

        /// <summary>
        /// Kept as a string rather than a DateTime, so sorting or comparing it is textual and
        /// depends on the stored format.
        /// </summary>
        [StringLength(45)]
        public string create_time { get; set; }
    }
}
