/*
 * Maps one trace_componnet_lot row keyed by a long aiid. Each row records the part type, part
 * number, supplier and optional lot used on a serial number at a workstation visit.
 */
namespace Warehouse.Models.mesModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class trace_componnet_lot
    {
        [Key]
        public long aiid { get; set; }
        /// <summary>
        /// A long that holds the aiid of a workstation visit; no foreign key to
        /// trace_workstation_visit is declared in this class.
        /// </summary>
        public long wks_visit_aiid { get; set; }
        [Required]
        [StringLength(30)]
        public string serial_nbr { get; set; }
        [Required]
        [StringLength(20)]
        public string wks_id { get; set; }
        public System.DateTime wks_visit_date { get; set; }
        [Required]
        [StringLength(20)]
        public string part_type { get; set; }
        [Required]
        [StringLength(20)]
        public string part_nbr { get; set; }
        [Required]
        [StringLength(20)]
        public string supplier_code { get; set; }
        /// <summary>
        /// The only optional string here, so a component can be traced without a lot number.
        /// </summary>
        [StringLength(20)]
        public string lot_nbr { get; set; }
    }
}
