/*
 * Maps js_mes.df_controlbasic, one row per ControlID. Each row describes a control's name, type,
 * default enable and visible flags, remark and state, with an optional FunctionID.
 */
namespace Warehouse.Models.mesMysqlModel {
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.df_controlbasic")]
    public class df_controlbasic {

        [Key]
        public int ControlID { get; set; }

        public int? FunctionID { get; set; }

        [StringLength(45)]
        public string ControlName { get; set; }

        [StringLength(45)]
        public string ControlType { get; set; }

        /// <summary>
        /// DefaultEnable, DefaultVisible and State are single-character strings, not bools.
        /// </summary>
        [StringLength(1)]
        public string DefaultEnable { get; set; }

        [StringLength(1)]
        public string DefaultVisible { get; set; }

        [StringLength(145)]
        public string Remark { get; set; }

        [StringLength(1)]
        public string State { get; set; }
    }
}
