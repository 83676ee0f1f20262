/*
 * Maps js_mes.df_user_usergroup, where each row pairs a USERNAME with a GROUPNAME and may carry a
 * NICKNAME. The pair forms the key, so a user appears at most once per group.
 */
using System.Web;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.df_user_usergroup")]
    public class df_user_usergroup
    {
        [Key]
        [Column(Order = 0)]
        [StringLength(40)]
        public string USERNAME { get; set; }

        [StringLength(40)]
        public string NICKNAME { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(255)]
        public string GROUPNAME { get; set; }
    }
}
