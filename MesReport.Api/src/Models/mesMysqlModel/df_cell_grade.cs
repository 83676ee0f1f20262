/*
 * Maps js_mes.df_cell_grade, which gives a Cell_Power for each (Cell_MID, Grade_of_Cell_Power) key
 * pair.
 */
namespace Warehouse.Models.mesMysqlModel {
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.df_cell_grade")]
    public class df_cell_grade {

        [Key]
        [Column(Order = 0)]
        [StringLength(20)]
        public string Cell_MID { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(20)]
        public string Grade_of_Cell_Power { get; set; }

        /// <summary>
        /// [Required] makes validation reject a Cell_Power that is null, empty or only whitespace.
        /// </summary>
        [Required]
        [StringLength(20)]
        public string Cell_Power { get; set; }
    }
}
