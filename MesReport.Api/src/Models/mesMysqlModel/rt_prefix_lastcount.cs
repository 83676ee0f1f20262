/*
 * Maps js_mes.rt_prefix_lastcount: one row per prefix string, which is the only key, paired with a
 * non-nullable int lastcount.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.rt_prefix_lastcount")]
    public class rt_prefix_lastcount
    {
        [System.ComponentModel.DataAnnotations.Key]
        [StringLength(45)]
        public string prefix { get; set; }

        public int lastcount { get; set; }
    }
}
