/*
 * Maps js_mes.df_usergroup_n2m, linking a UserID of up to 25 characters to a nullable GroupID. By
 * naming convention, ID is the key.
 */
using System.Web;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.df_usergroup_n2m")]
    public class df_usergroup_n2m
    {
        public int ID { get; set; }

        public int? GroupID { get; set; }

        [StringLength(25)]
        public string UserID { get; set; }
    }
}
