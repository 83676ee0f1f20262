/*
 * Maps a wks_component row whose key is wks_id, workorder and part_type, so each workstation and
 * work order holds one part number and lot per part type.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class wks_component
    {
        [Key]
        [Column(Order=0)]
        [StringLength(20)]
        public string wks_id { get; set; }
        [Key]
        [Column(Order=1)]
        [StringLength(45)]
        public string workorder { get; set; }
        [Key]
        [Column(Order=2)]
        [StringLength(20)]
        public string part_type { get; set; }
        [Required]
        [StringLength(20)]
        public string part_nbr { get; set; }
        [Required]
        [StringLength(20)]
        public string lot_nbr { get; set; }
        /// <summary>
        /// A non-nullable byte, so an unset value saves as 0.
        /// </summary>
        public byte lot_status { get; set; }
    }
}
