/*
 * Maps each combination of customer, exterior_grade and el_grade to a required final_grade and an
 * optional final_gradecode, with one row per combination.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    public class config_finalgrade
    {
        /// <summary>
        /// The Column Order values fix the composite key order as customer, exterior_grade,
        /// el_grade, so positional key lookups must pass values in that order.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [StringLength(20)]
        public string customer { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(10)]
        public string exterior_grade { get; set; }

        [Key]
        [Column(Order = 2)]
        [StringLength(10)]
        public string el_grade { get; set; }

        [Required]
        [StringLength(10)]
        public string final_grade { get; set; }

        [StringLength(10)]
        public string final_gradecode { get; set; }
    }
}
