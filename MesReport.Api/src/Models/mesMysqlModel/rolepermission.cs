/*
 * Maps js_mes.rolepermissions, one permission key granted to a role.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.rolepermissions")]
    public class rolepermission
    {
        public long RolePermissionId { get; set; }

        /// <summary>
        /// RoleId holds the owning role's key, and role is its navigation property, the inverse
        /// side of role.rolepermissions.
        /// </summary>
        public int RoleId { get; set; }

        [Required]
        [StringLength(100)]
        public string PermissionKey { get; set; }

        public virtual role role { get; set; }
    }
}
