/*
 * Maps one pallets_module_replace row keyed by a long aiid. Each row pairs an original serial
 * number with a new one on a pallet, together with a required comment, the time, the operator and
 * the machine.
 */
namespace Warehouse.Models.mesModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class pallets_module_replace
    {
        [Key]
        public long aiid { get; set; }
        [Required]
        [StringLength(30)]
        public string pallet_nbr { get; set; }
        /// <summary>
        /// Both serial fields are [Required] with the same 30-character limit, so a row cannot
        /// record a removal without a replacement.
        /// </summary>
        [Required]
        [StringLength(30)]
        public string ori_serial_nbr { get; set; }
        [Required]
        [StringLength(30)]
        public string new_serial_nbr { get; set; }
        [Required]
        [StringLength(100)]
        public string comments { get; set; }
        /// <summary>
        /// Non-nullable; an unset value is saved as DateTime.MinValue.
        /// </summary>
        public System.DateTime create_date { get; set; }
        [Column("operator")]
        [Required]
        [StringLength(45)]
        public string _operator { get; set; }
        [Required]
        [StringLength(45)]
        public string machine_name { get; set; }
    }
}
