/*
 * Maps one rfid_readlog row keyed by an int aiid. Each row ties a serial number to a tag id and
 * holds two text buffers from the read.
 */
namespace Warehouse.Models.mesModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class rfid_readlog
    {
        /// <summary>
        /// An int rather than a long, so this key tops out at int.MaxValue.
        /// </summary>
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
        /// Required here, while the same column in rfid_writedlog is optional.
        /// </summary>
        [Required]
        [StringLength(245)]
        public string basicbuff { get; set; }
        /// <summary>
        /// Optional and longer (345) than basicbuff (245).
        /// </summary>
        [StringLength(345)]
        public string pointbuff { get; set; }
        
    }
}
