/*
 * Maps one qc_visit row keyed by a long aiid. It records a serial number's status and visit type
 * against a schedule number at a given time. The operator and workstation columns are optional.
 */
namespace Warehouse.Models.mesModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class qc_visit
    {
        [Key]
        public long aiid { get; set; }
        [Required]
        [StringLength(30)]
        public string serial_nbr { get; set; }
        [Required]
        [StringLength(45)]
        public string schedule_nbr { get; set; }
        /// <summary>
        /// Limited to 5 characters and required.
        /// </summary>
        [Required]
        [StringLength(5)]
        public string serial_status { get; set; }
        public System.DateTime create_date { get; set; }
        /// <summary>
        /// Allows 10 characters here, while trace_workstation_visit.visit_type allows only 5, so
        /// copying values between the two can fail validation.
        /// </summary>
        [Required]
        [StringLength(10)]
        public string visit_type { get; set; }
        /// <summary>
        /// Maps the keyword-safe property to the operator column.
        /// </summary>
        [Column("operator")]
        [StringLength(45)]
        public string _operator { get; set; }
        [StringLength(20)]
        public string wks_id { get; set; }
    }
}
