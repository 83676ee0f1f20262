/*
 * Maps js_mes.release_info, one dated record per module with workshop, operator, banci,
 * replaced-cell count and work order.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.release_info")]
    public class release_info
    {
        /// <summary>
        /// module_id and create_date form the key, so one module can have several rows at different
        /// timestamps but not two at the same instant.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [StringLength(30)]
        public string module_id { get; set; }

        [StringLength(10)]
        public string workshop { get; set; }

        [StringLength(20)]
        public string create_op { get; set; }

        [Key]
        [Column(Order = 1)]
        public DateTime create_date { get; set; }

        [StringLength(10)]
        public string banci { get; set; }

        public sbyte? cell_replace_qty { get; set; }

        [StringLength(20)]
        public string work_order { get; set; }
    }
}
