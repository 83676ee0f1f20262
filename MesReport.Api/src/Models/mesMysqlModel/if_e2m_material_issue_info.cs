/*
 * Maps a row of js_mes.if_e2m_material_issue_info: a material lot issued against a work order and
 * BOM, with quantity, unit, vendor and remaining quantity. Every column except ID is optional.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.if_e2m_material_issue_info")]
    public class if_e2m_material_issue_info
    {
        /// <summary>
        /// ID carries no [Key] attribute, so which property becomes the key depends on the mapper's
        /// naming convention.
        /// </summary>
        public long ID { get; set; }

        [StringLength(45)]
        public string MaterialType { get; set; }

        [StringLength(45)]
        public string MaterialID { get; set; }

        [StringLength(55)]
        public string ERPLot { get; set; }

        [StringLength(45)]
        public string Vendor { get; set; }

        [StringLength(245)]
        public string Description { get; set; }

        /// <summary>
        /// Qty and RemainQty are nullable decimals, so code that sums them must handle null;
        /// decimal keeps base-10 fractions exact.
        /// </summary>
        public decimal? Qty { get; set; }

        [StringLength(45)]
        public string Unit { get; set; }

        [StringLength(45)]
        public string WorkOrder { get; set; }

        [StringLength(45)]
        public string BOMID { get; set; }

        public DateTime? InventoryTime { get; set; }

        [StringLength(45)]
        public string UserID { get; set; }

        public DateTime? CreateTime { get; set; }

        public decimal? RemainQty { get; set; }

        [StringLength(5)]
        public string Enable { get; set; }
    }
}
