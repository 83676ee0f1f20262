/*
 * Maps one row of js_mes.df_wo_bom_issue_detail, keyed by ID and RowNo in that order. Each row
 * holds one material line with supplier text, a unit, a MaterialBarcode and nullable decimal
 * quantities.
 */
using System;
using System.Web;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.df_wo_bom_issue_detail")]
    public class df_wo_bom_issue_detail
    {
        [Key]
        [Column(Order = 0)]
        [StringLength(45)]
        public string ID { get; set; }

        /// <summary>
        /// Caller-assigned row number. Together with ID it must be unique.
        /// </summary>
        [Key]
        [Column(Order = 1)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int RowNo { get; set; }

        [StringLength(45)]
        public string MaterialID { get; set; }

        [StringLength(45)]
        public string MaterialName { get; set; }

        [StringLength(45)]
        public string Supplier { get; set; }

        [StringLength(345)]
        public string SupplierDesc { get; set; }

        [StringLength(145)]
        public string Description { get; set; }

        [StringLength(45)]
        public string Unit { get; set; }

        /// <summary>
        /// Quantities are nullable decimals, so arithmetic on them must handle null. In a lifted C#
        /// sum, null plus a value yields null, not 0.
        /// </summary>
        public decimal? PieceQty { get; set; }

        public decimal? RequiredQty { get; set; }

        public decimal? Ullage { get; set; }

        public decimal? UsingQty { get; set; }

        public decimal? RemainderQty { get; set; }

        [StringLength(45)]
        public string MaterialBarcode { get; set; }

        public DateTime? CreateTime { get; set; }

        [StringLength(45)]
        public string df_wo_bom_issue_detailcol { get; set; }
    }
}
