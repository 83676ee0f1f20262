/*
 * Maps a seq_ctrl_checknbr row: one counter per area_code, with a required date_code string.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class seq_ctrl_checknbr
    {
        [Key]
        [StringLength(10)]
        public string area_code { get; set; }
        [Required]
        [StringLength(10)]
        public string date_code { get; set; }
        /// <summary>
        /// An int counter that sits beside date_code; this entity holds no rule for resetting it.
        /// </summary>
        public int seq_nbr { get; set; }
    }
}
