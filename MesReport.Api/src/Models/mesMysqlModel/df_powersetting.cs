/*
 * Maps one row of js_mes.df_powersetting, keyed by the int PGrade and the string IGrade in that
 * order. It also holds nullable int PLow/PUp and nullable double ILow/IUp columns.
 */
using System.Web;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.df_powersetting")]
    public class df_powersetting
    {
        /// <summary>
        /// Caller-assigned: DatabaseGenerated None stops the database from supplying this value.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int PGrade { get; set; }

        public int? PLow { get; set; }

        public int? PUp { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(20)]
        public string IGrade { get; set; }

        public double? ILow { get; set; }

        public double? IUp { get; set; }
    }
}
