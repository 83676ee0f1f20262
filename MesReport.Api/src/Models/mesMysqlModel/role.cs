/*
 * Maps js_mes.roles: a role with its name and the collections of permissions and user links that
 * refer to it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.roles")]
    public class role
    {
        /// <summary>
        /// Both collections start as empty HashSets, so callers can add to a new role without a
        /// null check.
        /// </summary>
        public role()
        {
            rolepermissions = new HashSet<rolepermission>();
            userroles = new HashSet<userrole>();
        }

        public int RoleId { get; set; }

        [Required]
        [StringLength(100)]
        public string RoleName { get; set; }

        public virtual ICollection<rolepermission> rolepermissions { get; set; }

        public virtual ICollection<userrole> userroles { get; set; }
    }
}
