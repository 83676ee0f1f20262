/*
 * Maps one pack_material_lot row, keyed by lot_nbr. Six of its strings are [Required], and the
 * quantity fields are decimals so that fractional amounts in the stated unit survive.
 */
namespace Warehouse.Models.mesModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class pack_material_lot
    {
        [Key]
        [StringLength(20)]
        public string lot_nbr { get; set; }
        /// <summary>
        /// Nullable, so a lot may exist with no quantity recorded; sums over this column need to
        /// handle null.
        /// </summary>
        public Nullable<decimal> lot_qty { get; set; }
        public System.DateTime create_date { get; set; }
        [Required]
        [StringLength(20)]
        public string part_nbr { get; set; }
        [Required]
        [StringLength(20)]
        public string supplier_code { get; set; }
        [StringLength(45)]
        public string orig_batch_nbr { get; set; }
        [Required]
        [StringLength(45)]
        public string workorder { get; set; }
        [Required]
        [StringLength(20)]
        public string schedule_nbr { get; set; }
        [Required]
        [StringLength(20)]
        public string wks_id { get; set; }
        [Required]
        [StringLength(10)]
        public string uom { get; set; }
        /// <summary>
        /// Also nullable and kept apart from lot_qty; nothing in this class keeps it at or below
        /// lot_qty.
        /// </summary>
        public Nullable<decimal> lot_qty_remaining { get; set; }
        /// <summary>
        /// Not nullable, so a new instance that never sets it is saved as 0.
        /// </summary>
        public decimal serial_requirement { get; set; }
        /// <summary>
        /// Maps the keyword-safe property name back to the operator column.
        /// </summary>
        [Column("operator")]
        [StringLength(45)]
        public string _operator { get; set; }
    }
}
