/*
 * Maps a seq_ctrl_material_lot row whose primary key is area_code, line_id and work_cell_id, so
 * each combination has its own counter and last_date.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class seq_ctrl_material_lot
    {
        /// <summary>
        /// Column(Order) 0, 1 and 2 set the key order EF uses for this composite key, for example
        /// in Find calls.
        /// </summary>
        [Key]
        [Column(Order=0)]
        [StringLength(10)]
        public string area_code { get; set; }
        [Key]
        [Column(Order=1)]
        [StringLength(5)]
        public string line_id { get; set; }
        [Key]
        [Column(Order=2)]
        [StringLength(5)]
        public string work_cell_id { get; set; }
        [Required]
        [StringLength(10)]
        public string last_date { get; set; }
        /// <summary>
        /// A short, so the counter ranges up to 32767.
        /// </summary>
        public short seq_nbr { get; set; }
    }
}
