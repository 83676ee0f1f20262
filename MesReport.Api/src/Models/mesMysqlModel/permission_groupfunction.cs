/*
 * Maps js_mes.permission_groupfunction, which pairs a group with a function name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.permission_groupfunction")]
    public class permission_groupfunction
    {
        /// <summary>
        /// GROUPNAME and FUNCTIONNAME together form the key, ordered 0 then 1. A group may list
        /// many functions, but each pair only once, and GROUPDESCRIPTION is stored again on every
        /// row of the group.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [StringLength(40)]
        public string GROUPNAME { get; set; }

        [Required]
        [StringLength(255)]
        public string GROUPDESCRIPTION { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(255)]
        public string FUNCTIONNAME { get; set; }

        [StringLength(45)]
        public string remark { get; set; }
    }
}
