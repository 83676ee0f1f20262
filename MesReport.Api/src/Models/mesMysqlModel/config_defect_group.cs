/*
 * Maps js_mes.config_defect_group, a lookup of defect groups by id with a code and a name.
 */
namespace Warehouse.Models.mesMysqlModel {
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.config_defect_group")]
    public class config_defect_group {

        /// <summary>
        /// The sbyte type limits the key to -128 through 127.
        /// </summary>
        [Key]
        public sbyte GroupID { get; set; }

        [StringLength(45)]
        public string GroupCode { get; set; }

        [StringLength(45)]
        public string GroupName { get; set; }
    }
}
