/*
 * Maps a seq_ctrl_container row: one container counter and a pallet quantity per area_code, with a
 * last_date string.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class seq_ctrl_container
    {
        [Key]
        [StringLength(10)]
        public string area_code { get; set; }
        [Required]
        [StringLength(10)]
        public string last_date { get; set; }
        /// <summary>
        /// A byte, so the stored counter is limited to 0 through 255.
        /// </summary>
        public byte container_seq_nbr { get; set; }
        /// <summary>
        /// Also a byte, limited to 255, matching pack_containers.pack_qty.
        /// </summary>
        public byte pallet_qty { get; set; }
    }
}
