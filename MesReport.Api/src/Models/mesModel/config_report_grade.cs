/*
 * Maps a customer and exterior_grade to a report_grade, one row per pair, with the same key layout
 * as config_finalgrade minus el_grade.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    public class config_report_grade
    {
        [Key]
        [Column(Order = 0)]
        [StringLength(20)]
        public string customer { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(10)]
        public string exterior_grade { get; set; }

        /// <summary>
        /// This is required, so every row must give a grade.
        /// </summary>
        [Required]
        [StringLength(10)]
        public string report_grade { get; set; }
    }
}
