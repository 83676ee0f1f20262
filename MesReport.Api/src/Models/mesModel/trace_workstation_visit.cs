/*
 * Maps one trace_workstation_visit row keyed by a long aiid. It records each pass of a serial
 * number through a workstation, with schedule, time, visit type, shift and operator.
 */
namespace Warehouse.Models.mesModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class trace_workstation_visit
    {
        [Key]
        public long aiid { get; set; }
        [Required]
        [StringLength(30)]
        public string serial_nbr { get; set; }
        [Required]
        [StringLength(45)]
        public string schedule_nbr { get; set; }
        [Required]
        [StringLength(20)]
        public string wks_id { get; set; }
        public System.DateTime wks_visit_date { get; set; }
        /// <summary>
        /// Limited to 5 characters, shorter than qc_visit.visit_type.
        /// </summary>
        [Required]
        [StringLength(5)]
        public string visit_type { get; set; }
        /// <summary>
        /// Non-nullable here, unlike the nullable shift_type on pack_containers and pack_pallets,
        /// so an unset value saves as 0.
        /// </summary>
        public byte shift_type { get; set; }
        /// <summary>
        /// Maps the underscore-prefixed property to the operator column.
        /// </summary>
        [Column("operator")]
        [StringLength(45)]
        public string _operator { get; set; }
    }
}
