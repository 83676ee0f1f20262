/*
 * Maps a pc_config row keyed by an int Id. The row holds workshop, line and working text with an
 * integer value.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class pc_config
    {
        [Key]
        public int Id { get; set; }
        [StringLength(50)]
        public string WorkShop { get; set; }
        [StringLength(50)]
        public string Line { get; set; }
        [StringLength(50)]
        public string Working { get; set; }
        /// <summary>
        /// Non-nullable int, so a row saved without setting it stores 0.
        /// </summary>
        public int value { get; set; }
    }
}
