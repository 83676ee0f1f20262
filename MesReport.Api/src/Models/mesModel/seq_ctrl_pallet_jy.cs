/*
 * Maps a seq_ctrl_pallet_jy row: a short counter keyed by a pre_suffix of up to 30 characters.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class seq_ctrl_pallet_jy
    {
        [Key]
        [StringLength(30)]
        public string pre_suffix { get; set; }
        public short seq_nbr { get; set; }
    }
}
