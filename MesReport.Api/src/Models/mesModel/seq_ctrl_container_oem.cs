/*
 * Maps a seq_ctrl_container_oem row keyed by pre_suffix.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class seq_ctrl_container_oem
    {
        [Key]
        [StringLength(30)]
        public string pre_suffix { get; set; }
        /// <summary>
        /// A byte counter, limited to 0 through 255.
        /// </summary>
        public byte seq_nbr { get; set; }
    }
}
