/*
 * Maps js_mes.df_eqp_type, a list of machine types keyed by machine_type, each with an optional
 * remark.
 */
namespace Warehouse.Models.mesMysqlModel {
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.df_eqp_type")]
    public class df_eqp_type {

        [Key]
        [StringLength(50)]
        public string machine_type { get; set; }

        [StringLength(100)]
        public string remark { get; set; }
    }
}
