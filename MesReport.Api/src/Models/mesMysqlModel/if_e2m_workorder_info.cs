/*
 * Maps a row of js_mes.if_e2m_workorder_info: a work order record carrying workshop, quantity,
 * BOM, type, module, PID, crystal and cell attributes, plan time and state. Its text columns are
 * mostly 45 characters wide, wider than the 20-character columns that hold similar fields in
 * df_wo_info.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.if_e2m_workorder_info")]
    public class if_e2m_workorder_info
    {
        [StringLength(10)]
        public string OrgID { get; set; }

        [Required]
        [StringLength(45)]
        public string WorkShop { get; set; }

        /// <summary>
        /// WorkOrder is the primary key, so there is one row per work order number; the attribute
        /// makes it the key, not its position in the class.
        /// </summary>
        [Key]
        [StringLength(45)]
        public string WorkOrder { get; set; }

        public int Qty { get; set; }

        [StringLength(45)]
        public string BOMID { get; set; }

        [Required]
        [StringLength(45)]
        public string WorkOrder_Type { get; set; }

        [StringLength(45)]
        public string ProductType { get; set; }

        [Required]
        [StringLength(45)]
        public string Module_Type { get; set; }

        [Required]
        [StringLength(45)]
        public string PID_Type { get; set; }

        [StringLength(45)]
        public string ModuleColor { get; set; }

        [Required]
        [StringLength(75)]
        public string Cristal_Type { get; set; }

        [StringLength(45)]
        public string Cell_Size { get; set; }

        /// <summary>
        /// Qty and Cell_Qty are non-nullable ints and default to 0 if unset, while PlanDateTime and
        /// CreateTime may be null.
        /// </summary>
        public int Cell_Qty { get; set; }

        [StringLength(45)]
        public string Cell_Type { get; set; }

        public DateTime? PlanDateTime { get; set; }

        [StringLength(45)]
        public string SaleOrder { get; set; }

        [StringLength(245)]
        public string Description { get; set; }

        [StringLength(45)]
        public string UserID { get; set; }

        public DateTime? CreateTime { get; set; }

        [StringLength(45)]
        public string State { get; set; }
    }
}
