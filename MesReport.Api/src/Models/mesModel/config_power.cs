/*
 * Defines a power band for each power_grade within a power_grade_group_id, as decimal lower and
 * upper limits.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    public class config_power
    {
        /// <summary>
        /// DatabaseGenerated None means both key parts are supplied by the application and not
        /// generated by the database.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short power_grade_group_id { get; set; }

        [Key]
        [Column(Order = 1)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short power_grade { get; set; }

        public decimal lower_power { get; set; }

        public decimal upper_power { get; set; }
    }
}
