/*
 * Maps js_mes.df_usergroup_pn2m, linking a nullable GroupID to a nullable FunctionID. By naming
 * convention, ID is the key.
 */
using System.Web;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.df_usergroup_pn2m")]
    public class df_usergroup_pn2m
    {
        public int ID { get; set; }

        public int? GroupID { get; set; }

        public int? FunctionID { get; set; }
    }
}
