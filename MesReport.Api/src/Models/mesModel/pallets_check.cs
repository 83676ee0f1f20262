/*
 * Maps one pallets_check row, keyed by check_nbr. The operator, status and creation time are each
 * mandatory.
 */
namespace Warehouse.Models.mesModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class pallets_check
    {
        [Key]
        [StringLength(50)]
        public string check_nbr { get; set; }
        /// <summary>
        /// Renamed because operator is a C# keyword; the attribute keeps the database column name.
        /// </summary>
        [Column("operator")]
        [Required]
        [StringLength(45)]
        public string _operator { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value is saved as DateTime.MinValue.
        /// </summary>
        public System.DateTime create_date { get; set; }
        [Required]
        [StringLength(20)]
        public string check_status { get; set; }
    }
}
