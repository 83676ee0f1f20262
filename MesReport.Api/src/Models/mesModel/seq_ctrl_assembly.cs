/*
 * Maps a seq_ctrl_assembly row: one sequence counter per area_code, stored beside a last_date
 * string.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class seq_ctrl_assembly
    {
        [Key]
        [StringLength(10)]
        public string area_code { get; set; }
        /// <summary>
        /// Stored as a string of up to 10 characters, not a DateTime.
        /// </summary>
        [Required]
        [StringLength(10)]
        public string last_date { get; set; }
        /// <summary>
        /// An int counter; this class does no incrementing or resetting.
        /// </summary>
        public int seq_nbr { get; set; }
    }
}
