/*
 * Maps one row of js_mes.df_module_power_his, with the same columns as df_module_power plus
 * Update_Time. Its key spans ten properties. It adds NAMEPLATE_TYPE, LOWERPOWER, LOWERIMP and
 * SEQUENCE to the key parts that df_module_power uses, so rows that differ only in those fields
 * can exist side by side here.
 */
using System;
using System.Web;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.df_module_power_his")]
    public class df_module_power_his
    {
        [Key]
        [Column(Order = 0)]
        [StringLength(20)]
        public string Q1_ID { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(40)]
        public string GRADE_TYPE { get; set; }

        [Key]
        [Column(Order = 2)]
        [StringLength(40)]
        public string NAMEPLATE_TYPE { get; set; }

        [Key]
        [Column(Order = 3)]
        [StringLength(40)]
        public string CELL_SIZE { get; set; }

        [Key]
        [Column(Order = 4)]
        public float POWER_GRADE { get; set; }

        [StringLength(10)]
        public string IMP_GRADE { get; set; }

        [Key]
        [Column(Order = 5)]
        public double UPPERPOWER { get; set; }

        [Key]
        [Column(Order = 6)]
        public double LOWERPOWER { get; set; }

        [Key]
        [Column(Order = 7)]
        public double UPPERIMP { get; set; }

        [Key]
        [Column(Order = 8)]
        public double LOWERIMP { get; set; }

        /// <summary>
        /// Last key part. Key columns must hold a value, so SEQUENCE needs one even though it has
        /// no Required attribute.
        /// </summary>
        [Key]
        [Column(Order = 9)]
        [StringLength(3)]
        public string SEQUENCE { get; set; }

        [StringLength(10)]
        public string power_grade_type { get; set; }

        public DateTime? Create_time { get; set; }

        [StringLength(45)]
        public string UserID { get; set; }

        [StringLength(45)]
        public string Computer { get; set; }

        [StringLength(45)]
        public string Location { get; set; }

        /// <summary>
        /// Nullable, unlike the key columns, so a row may carry no update time.
        /// </summary>
        public DateTime? Update_Time { get; set; }
    }
}
