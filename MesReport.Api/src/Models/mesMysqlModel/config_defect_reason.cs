/*
 * Maps js_mes.config_defect_reason, which gives a ReasonCode and optional index values for each
 * (defect_group, defect_type) pair.
 */
namespace Warehouse.Models.mesMysqlModel {
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.config_defect_reason")]
    public class config_defect_reason {

        [Key]
        [Column(Order = 0)]
        [StringLength(45)]
        public string defect_group { get; set; }
        
        [Key]
        [Column(Order = 1)]
        [StringLength(45)]
        public string defect_type { get; set; }

        [StringLength(45)]
        public string ReasonCode { get; set; }

        /// <summary>
        /// Both index columns are nullable sbyte values, so each holds -128 through 127 or null.
        /// </summary>
        public sbyte? defect_group_idx { get; set; }

        public sbyte? defect_type_idx { get; set; }
    }
}
