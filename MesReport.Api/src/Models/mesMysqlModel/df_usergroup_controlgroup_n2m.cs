/*
 * Maps js_mes.df_usergroup_controlgroup_n2m, linking a UserID to a nullable ControlGroupID. By
 * naming convention, ID is the key.
 */
using System.Web;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.df_usergroup_controlgroup_n2m")]
    public class df_usergroup_controlgroup_n2m
    {
        public int ID { get; set; }

        public int? ControlGroupID { get; set; }

        [StringLength(45)]
        public string UserID { get; set; }
    }
}
