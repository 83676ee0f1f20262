/*
 * Maps js_mes.config_active_type, a lookup from an active_type code of up to 10 characters to its
 * description.
 */
namespace Warehouse.Models.mesMysqlModel {

    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.config_active_type")]
    public class config_active_type {

        [Key]
        [StringLength(10)]
        public string active_type { get; set; }

        [StringLength(20)]
        public string active_type_desc { get; set; }
    }
}
