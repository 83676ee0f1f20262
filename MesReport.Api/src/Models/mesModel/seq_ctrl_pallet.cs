/*
 * Maps a seq_ctrl_pallet row: one short counter per area_code, with a last_date string.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class seq_ctrl_pallet
    {
        [Key]
        [StringLength(10)]
        public string area_code { get; set; }
        [Required]
        [StringLength(10)]
        public string last_date { get; set; }
        /// <summary>
        /// A short, limited to 32767.
        /// </summary>
        public short seq_nbr { get; set; }
    }
}
