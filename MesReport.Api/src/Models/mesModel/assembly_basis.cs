/*
 * Holds one row per serial number that lists a part number, a supplier code and a lot number for
 * each material used to build it. serial_nbr is the only key, so each serial has at most one such
 * row. workorder, product_code and schedule_nbr are required, while every material field may be
 * null. The same three-field pattern repeats for cell, glass, eva, bks, frame, jbox, huiliu,
 * hulian and glue, so adding a material means adding all three fields with the same 20-character
 * limit.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;


    public class assembly_basis
    {
        /// <summary>
        /// Has the same 30-character length as the serial_nbr key of assembly_status, so rows of
        /// the two classes can be matched one to one on it.
        /// </summary>
        [Key]
        [StringLength(30)]
        public string serial_nbr { get; set; }

        [Required]
        [StringLength(30)]
        public string workorder { get; set; }

        [Required]
        [StringLength(20)]
        public string product_code { get; set; }

        [Required]
        [StringLength(20)]
        public string schedule_nbr { get; set; }

        /// <summary>
        /// Cell lists its fields as part, lot, supplier, while the other materials list part,
        /// supplier, lot, so match these fields by name rather than by position.
        /// </summary>
        [StringLength(20)]
        public string cell_part_nbr { get; set; }

        [StringLength(20)]
        public string cell_lot_nbr { get; set; }

        [StringLength(20)]
        public string cell_supplier_code { get; set; }

        [StringLength(20)]
        public string glass_part_nbr { get; set; }

        [StringLength(20)]
        public string glass_supplier_code { get; set; }

        [StringLength(20)]
        public string glass_lot_nbr { get; set; }

        [StringLength(20)]
        public string eva_part_nbr { get; set; }

        [StringLength(20)]
        public string eva_supplier_code { get; set; }

        [StringLength(20)]
        public string eva_lot_nbr { get; set; }

        [StringLength(20)]
        public string bks_part_nbr { get; set; }

        [StringLength(20)]
        public string bks_supplier_code { get; set; }

        [StringLength(20)]
        public string bks_lot_nbr { get; set; }

        [StringLength(20)]
        public string frame_part_nbr { get; set; }

        [StringLength(20)]
        public string frame_supplier_code { get; set; }

        [StringLength(20)]
        public string frame_lot_nbr { get; set; }

        [StringLength(20)]
        public string jbox_part_nbr { get; set; }

        [StringLength(20)]
        public string jbox_supplier_code { get; set; }

        [StringLength(20)]
        public string jbox_lot_nbr { get; set; }

        [StringLength(20)]
        public string huiliu_part_nbr { get; set; }

        [StringLength(20)]
        public string huiliu_supplier_code { get; set; }

        [StringLength(20)]
        public string huiliu_lot_nbr { get; set; }

        [StringLength(20)]
        public string hulian_part_nbr { get; set; }

        [StringLength(20)]
        public string hulian_supplier_code { get; set; }

        [StringLength(20)]
        public string hulian_lot_nbr { get; set; }

        [StringLength(20)]
        public string glue_part_nbr { get; set; }

        [StringLength(20)]
        public string glue_supplier_code { get; set; }

        [StringLength(20)]
        public string glue_lot_nbr { get; set; }
    }
}
