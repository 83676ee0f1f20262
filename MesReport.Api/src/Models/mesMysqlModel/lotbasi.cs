/*
 * Maps a row of js_mes.lotbasis, one record per module. It holds the module's work order, status,
 * factory and workshop, flow position, cell batch, grades, creator and inventory flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.lotbasis")]
    public class lotbasi
    {
        /// <summary>
        /// Module_ID is the primary key, up to 80 characters, so each module has exactly one row.
        /// </summary>
        [Key]
        [StringLength(80)]
        public string Module_ID { get; set; }

        /// <summary>
        /// WorkOrder_ID has the same 40-character length as df_wo_info.workorder_id, but no
        /// navigation property or foreign key attribute links the two here.
        /// </summary>
        [Required]
        [StringLength(40)]
        public string WorkOrder_ID { get; set; }

        [StringLength(45)]
        public string ReWorkOrder { get; set; }

        [StringLength(20)]
        public string Status { get; set; }

        [StringLength(20)]
        public string Factory_ID { get; set; }

        [StringLength(20)]
        public string Workshop_ID { get; set; }

        /// <summary>
        /// current_flow_id and next_flow_id are non-nullable sbytes, limited to -128..127 and 0
        /// when unset.
        /// </summary>
        public sbyte current_flow_id { get; set; }

        public sbyte next_flow_id { get; set; }

        [StringLength(20)]
        public string worksite { get; set; }

        [StringLength(40)]
        public string cell_batch_no { get; set; }

        [StringLength(20)]
        public string Appearance_grade { get; set; }

        [StringLength(20)]
        public string EL_Grade { get; set; }

        [StringLength(20)]
        public string final_grade { get; set; }

        public DateTime Create_Date { get; set; }

        [StringLength(20)]
        public string OP_ID { get; set; }

        [StringLength(40)]
        public string sale_order { get; set; }

        public int? IsInventory { get; set; }

        [StringLength(45)]
        public string ProduceNotice { get; set; }
    }
}
