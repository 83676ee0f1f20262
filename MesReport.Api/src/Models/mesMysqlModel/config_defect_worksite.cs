/*
 * Maps js_mes.config_defect_worksite: one row per worksite, with an optional sequence number and
 * up to 255 characters of SQL text in query_sql.
 */
namespace Warehouse.Models.mesMysqlModel {

    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.config_defect_worksite")]
    public class config_defect_worksite {

        [Key]
        [StringLength(45)]
        public string worksite { get; set; }

        public sbyte? worksite_seq { get; set; }

        [StringLength(255)]
        public string query_sql { get; set; }
    }
}
