/*
 * Holds one permission entry for a user: a PermissionKey with a Granted bool, tied to its user
 * through UserId and the user navigation property.
 */
namespace Warehouse.Models.mesMysqlModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.userpermissions")]
    public class userpermission
    {
        public long UserPermissionId { get; set; }

        public int UserId { get; set; }

        [Required]
        [StringLength(100)]
        public string PermissionKey { get; set; }

        public bool Granted { get; set; }

        public virtual user user { get; set; }
    }
}
