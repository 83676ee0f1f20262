/*
 * Maps one pallets_check_deleted_hist row, keyed by a long aiid column. Each string column is
 * [Required], so every history row must carry the pallet, operator, machine, comment and check
 * number.
 */
namespace Warehouse.Models.mesModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class pallets_check_deleted_hist
    {
        /// <summary>
        /// A long integer key; with no DatabaseGenerated attribute, EF's default for a numeric key
        /// lets the database assign it.
        /// </summary>
        [Key]
        public long aiid { get; set; }
        [Required]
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
        [Required]
        [StringLength(100)]
        public string comments { get; set; }
        /// <summary>
        /// Same length (50) as pallets_check.check_nbr, though no link between the tables is
        /// declared.
        /// </summary>
        [Required]
        [StringLength(50)]
        public string check_nbr { get; set; }
    }
}
