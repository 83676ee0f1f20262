/*
 * Maps a seq_ctrl_container_jy row keyed by pre_suffix. Both numbers on the row are bytes, so each
 * is limited to 0 through 255.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class seq_ctrl_container_jy
    {
        [Key]
        [StringLength(30)]
        public string pre_suffix { get; set; }
        public byte container_seq_nbr { get; set; }
        public byte pallet_qty { get; set; }
    }
}
