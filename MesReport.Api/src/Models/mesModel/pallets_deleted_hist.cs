/*
 * Maps one pallets_deleted_hist row, keyed by a long aiid. It records pallet, time, operator,
 * machine and workstation for each entry, and every string column is [Required].
 */
namespace Warehouse.Models.mesModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class pallets_deleted_hist
    {
        /// <summary>
        /// A numeric key with no DatabaseGenerated attribute, so EF by default expects the database
        /// to assign it.
        /// </summary>
        [Key]
        public long aiid { get; set; }
        [Required]
        [StringLength(30)]
        public string pallet_nbr { get; set; }
        public System.DateTime del_time { get; set; }
        /// <summary>
        /// The attribute maps the underscore-prefixed property to the operator column.
        /// </summary>
        [Column("operator")]
        [Required]
        [StringLength(45)]
        public string _operator { get; set; }
        [Required]
        [StringLength(45)]
        public string machine_name { get; set; }
        [Required]
        [StringLength(20)]
        public string wks_id { get; set; }
    }
}
