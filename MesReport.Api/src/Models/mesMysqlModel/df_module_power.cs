/*
 * Maps one row of js_mes.df_module_power. Six properties form the composite key, in Column Order:
 * Q1_ID, GRADE_TYPE, CELL_SIZE, POWER_GRADE, UPPERPOWER, UPPERIMP. A lookup by key must supply the
 * values in that order. NAMEPLATE_TYPE and SEQUENCE are Required.
 */
using System;
using System.Web;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.df_module_power")]
    public class df_module_power
    {
        [Key]
        [Column(Order = 0)]
        [StringLength(20)]
        public string Q1_ID { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(40)]
        public string GRADE_TYPE { get; set; }

        [StringLength(40)]
        [Required]
        public string NAMEPLATE_TYPE { get; set; }

        [Key]
        [Column(Order = 2)]
        [StringLength(40)]
        public string CELL_SIZE { get; set; }

        /// <summary>
        /// This key part is stored as a float, while the other numeric columns are doubles. A
        /// lookup must supply the same float value that is stored.
        /// </summary>
        [Key]
        [Column(Order = 3)]
        public float POWER_GRADE { get; set; }

        [StringLength(10)]
        public string IMP_GRADE { get; set; }

        [Key]
        [Column(Order = 4)]
        public double UPPERPOWER { get; set; }

        public double LOWERPOWER { get; set; }

        [Key]
        [Column(Order = 5)]
        public double UPPERIMP { get; set; }

        public double LOWERIMP { get; set; }

        /// <summary>
        /// Text of at most three characters, so it orders by characters: "10" sorts before "9"
        /// unless written as "009".
        /// </summary>
        [StringLength(3)]
        [Required]
        public string SEQUENCE { get; set; }

        [StringLength(10)]
        public string power_grade_type { get; set; }

        public DateTime? Create_Time { get; set; }

        [StringLength(45)]
        public string UserID { get; set; }

        [StringLength(45)]
        public string Computer { get; set; }

        [StringLength(45)]
        public string Location { get; set; }
    }
}
