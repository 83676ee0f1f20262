/*
 * Maps js_mes.df_worksite_list, keyed by wroksite_id. Each row holds a description, an optional
 * sbyte worksite_seq, and a query_sql string of up to 245 characters.
 */
using System.Web;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.df_worksite_list")]
    public class df_worksite_list
    {
        [Key]
        [StringLength(20)]
        public string wroksite_id { get; set; }

        [StringLength(100)]
        public string desc { get; set; }

        public sbyte? worksite_seq { get; set; }

        [StringLength(245)]
        public string query_sql { get; set; }
    }
}
