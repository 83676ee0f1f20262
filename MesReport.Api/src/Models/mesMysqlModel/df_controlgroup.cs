/*
 * Maps js_mes.df_controlgroup, named control groups with a description. ID is the key by Entity
 * Framework naming convention.
 */
namespace Warehouse.Models.mesMysqlModel {
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.df_controlgroup")]
    public class df_controlgroup {

        public int ID { get; set; }

        [StringLength(45)]
        public string ControlGroupName { get; set; }

        [StringLength(45)]
        public string Description { get; set; }
    }
}
