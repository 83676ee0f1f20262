/*
 * Maps js_mes.df_controlgroup_n2m: rows that pair a ControlGroupID with a ControlID under their
 * own ID key.
 */
namespace Warehouse.Models.mesMysqlModel {
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.df_controlgroup_n2m")]
    public class df_controlgroup_n2m {

        public int ID { get; set; }

        public int? ControlGroupID { get; set; }

        public int? ControlID { get; set; }
    }
}
