/*
 * Maps a seq_ctrl_wo_zx row whose key is area_code plus plan_date, so each area keeps one counter
 * per plan_date value.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class seq_ctrl_wo_zx
    {
        [Key]
        [Column(Order=0)]
        [StringLength(10)]
        public string area_code { get; set; }
        /// <summary>
        /// A string of at most 6 characters used as the second key column.
        /// </summary>
        [Key]
        [Column(Order=1)]
        [StringLength(6)]
        public string plan_date { get; set; }
        public short seq_nbr { get; set; }
    }
}
