/*
 * Maps a seq_ctrl_assembly_jy row: an int counter keyed by a presuffix string of up to 30
 * characters.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class seq_ctrl_assembly_jy
    {
        [Key]
        [StringLength(30)]
        public string presuffix { get; set; }
        public int seq_nbr { get; set; }
    }
}
