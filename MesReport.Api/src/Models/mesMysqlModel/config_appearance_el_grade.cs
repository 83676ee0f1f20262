/*
 * Maps js_mes.config_appearance_el_grade, which gives a Final_Grade and a remark for each pair of
 * Appearance_Grade and El_Grade.
 */
namespace Warehouse.Models.mesMysqlModel {

    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.config_appearance_el_grade")]
    public class config_appearance_el_grade {

        /// <summary>
        /// The two grades together form the key, so each pair has at most one row and one
        /// Final_Grade.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [StringLength(10)]
        public string Appearance_Grade { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(10)]
        public string El_Grade { get; set; }

        [StringLength(10)]
        public string Final_Grade { get; set; }

        [StringLength(45)]
        public string Remark { get; set; }
    }
}
