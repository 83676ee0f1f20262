/*
 * Maps one rfid_writedlog row keyed by an int aiid. It has the same shape as rfid_readlog, except
 * that basicbuff is not required.
 */
namespace Warehouse.Models.mesModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class rfid_writedlog
    {
        [Key]
        public int aiid { get; set; }
        [Required]
        [StringLength(30)]
        public string serial_nbr { get; set; }
        [Required]
        [StringLength(45)]
        public string tagid { get; set; }
        public System.DateTime create_date { get; set; }
        /// <summary>
        /// Optional here, unlike rfid_readlog, so a written-log row may have null in both buffers.
        /// </summary>
        [StringLength(245)]
        public string basicbuff { get; set; }
        [StringLength(345)]
        public string pointbuff { get; set; }
    }
}
