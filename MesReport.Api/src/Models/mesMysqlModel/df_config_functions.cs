/*
 * Maps js_mes.df_config_functions, one row per FUNCTIONNAME. Each row holds access and display
 * names in English and local form, a workshop, condition and data ids, an Excel template name,
 * service and display types, an assembly name, a state and a menu id.
 */
namespace Warehouse.Models.mesMysqlModel {
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.df_config_functions")]
    public class df_config_functions {

        [Required]
        [StringLength(255)]
        public string ENGACCESSNAME { get; set; }

        [Required]
        [StringLength(255)]
        public string LOCALACCESSNAME { get; set; }

        [Required]
        [StringLength(255)]
        public string ENGDISPLAYNAME { get; set; }

        [Required]
        [StringLength(255)]
        public string LOCALDISPLAYNAME { get; set; }

        [Required]
        [StringLength(40)]
        public string WORKSHOP { get; set; }

        /// <summary>
        /// This is the only key property. It is declared after several required fields, but its
        /// position in the class does not affect the mapping.
        /// </summary>
        [Key]
        [StringLength(255)]
        public string FUNCTIONNAME { get; set; }

        [Required]
        [StringLength(100)]
        public string CONDITIONID { get; set; }

        /// <summary>
        /// Has the same length as df_config_data.DATAID, but no navigation property links the two.
        /// </summary>
        [Required]
        [StringLength(100)]
        public string DATAID { get; set; }

        [StringLength(64)]
        public string EXCELTEMPLATE { get; set; }

        [StringLength(40)]
        public string SERVICETYPE { get; set; }

        /// <summary>
        /// TypeName char maps ISREPORT to a fixed-width char column that holds one character.
        /// </summary>
        [Column(TypeName = "char")]
        [Required]
        [StringLength(1)]
        public string ISREPORT { get; set; }

        [StringLength(10)]
        public string DISPLAYTYPE { get; set; }

        [StringLength(45)]
        public string Assembly { get; set; }

        [StringLength(5)]
        public string State { get; set; }

        public int? MenuShowID { get; set; }
    }
}
