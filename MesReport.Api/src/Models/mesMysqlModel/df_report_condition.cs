/*
 * Maps one row of js_mes.df_report_condition, keyed by CONDITIONID and ENGDISPLAYNAME in that
 * order. Each row describes a condition with display names, a TOOLBOX, a default value, a colour,
 * a visibility flag, a link event, and REGEX text of up to 1024 characters.
 */
using System.Web;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.df_report_condition")]
    public class df_report_condition
    {
        [Key]
        [Column(Order = 0)]
        [StringLength(100)]
        public string CONDITIONID { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(40)]
        public string ENGDISPLAYNAME { get; set; }

        [StringLength(40)]
        public string LOCALDISPLAYNAME { get; set; }

        [StringLength(32)]
        [Required]
        public string TOOLBOX { get; set; }

        [StringLength(64)]
        public string DEFAULTVALUE { get; set; }

        [StringLength(32)]
        public string COLOR { get; set; }

        /// <summary>
        /// Mapped to a one-character char column and marked Required, so it must hold exactly one
        /// non-empty character.
        /// </summary>
        [Column(TypeName = "char")]
        [StringLength(1)]
        [Required]
        public string ISVISIBILITY { get; set; }

        [StringLength(455)]
        public string LINKEVENT { get; set; }

        /// <summary>
        /// Three-character text, so "10" sorts before "9".
        /// </summary>
        [StringLength(3)]
        [Required]
        public string SEQUENCE { get; set; }

        [StringLength(455)]
        public string LINKDESCRIPTION { get; set; }

        [StringLength(1024)]
        public string REGEX { get; set; }

        [StringLength(255)]
        public string REMARK { get; set; }
    }
}
