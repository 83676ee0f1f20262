/*
 * Maps rows of js_mes.rt_material_lot_info, keyed by MaterialBarcode alone. Each barcode can
 * therefore appear in only one row, and the key rejects a second insert with the same barcode.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Warehouse.Models.mesMysqlModel {
    [Table("js_mes.rt_material_lot_info")]
    public class rt_material_lot_info
    {
        [Key]
        [StringLength(100)]
        public string MaterialBarcode { get; set; }

        /// <summary>
        /// Capped at 100 characters like MaterialBarcode, so it can hold any barcode that is valid
        /// as a key of this same table.
        /// </summary>
        [StringLength(100)]
        public string FromMaterialBarcode { get; set; }

        [StringLength(45)]
        public string WorkOrder { get; set; }

        [StringLength(45)]
        public string ProduceNotice { get; set; }

        [StringLength(45)]
        public string BOMID { get; set; }

        [StringLength(45)]
        public string MaterialID { get; set; }

        [StringLength(45)]
        public string MaterialName { get; set; }

        [StringLength(145)]
        public string SupplierDesc { get; set; }

        [StringLength(45)]
        public string Description { get; set; }

        /// <summary>
        /// Qty, PieceQty, Ullage and RemainderQty use nullable decimal rather than double, so
        /// stored amounts keep exact decimal digits and stay null when unknown.
        /// </summary>
        public decimal? Qty { get; set; }

        public decimal? PieceQty { get; set; }

        public decimal? Ullage { get; set; }

        public decimal? RemainderQty { get; set; }

        [StringLength(45)]
        public string Unit { get; set; }

        [StringLength(45)]
        public string Station { get; set; }

        [StringLength(45)]
        public string MaterialType { get; set; }

        public DateTime? CreateTime { get; set; }
    }
}
