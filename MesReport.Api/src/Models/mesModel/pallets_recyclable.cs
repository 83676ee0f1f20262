/*
 * Maps one pallets_recyclable row, keyed by pallet_nbr, so each pallet number appears at most
 * once. Every string column is [Required].
 */
namespace Warehouse.Models.mesModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class pallets_recyclable
    {
        [Key]
        [StringLength(30)]
        public string pallet_nbr { get; set; }
        public System.DateTime del_time { get; set; }
        [Column("operator")]
        [Required]
        [StringLength(45)]
        public string _operator { get; set; }
        [Required]
        [StringLength(45)]
        public string machine_name { get; set; }
        /// <summary>
        /// Limited to exactly one character at most and required, so it holds a single-character
        /// flag rather than a bool.
        /// </summary>
        [Required]
        [StringLength(1)]
        public string in_use { get; set; }
        [Required]
        [StringLength(20)]
        public string wks_id { get; set; }
    }
}
