/*
 * Divides each power grade of a group into current grades, each with decimal lower and upper
 * current limits. The key is group, power grade and current grade, in that order.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    public class config_power_current
    {
        [Key]
        [Column(Order = 0)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short power_grade_group_id { get; set; }

        [Key]
        [Column(Order = 1)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short power_grade { get; set; }

        /// <summary>
        /// current_grade is text, unlike the two numeric key parts before it.
        /// </summary>
        [Key]
        [Column(Order = 2)]
        [StringLength(20)]
        public string current_grade { get; set; }

        public decimal lower_current { get; set; }

        public decimal upper_current { get; set; }
    }
}
