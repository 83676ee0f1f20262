/*
 * Maps js_mes.config_permission, a set of name and value pairs, each with a description.
 */
namespace Warehouse.Models.mesMysqlModel {
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.config_permission")]
    public class config_permission {

        /// <summary>
        /// Keyed by (name, value), so a name can have many values but each pair appears only once.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [StringLength(20)]
        public string name { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(45)]
        public string value { get; set; }

        [StringLength(45)]
        public string desc { get; set; }
    }
}
