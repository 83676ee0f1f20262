/*
 * Links a user to a role; each row pairs a UserId with a RoleId and carries navigation properties
 * to the user and role objects.
 */
namespace Warehouse.Models.mesMysqlModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.userroles")]
    public class userrole
    {
        public long UserRoleId { get; set; }

        public int UserId { get; set; }

        public int RoleId { get; set; }

        public virtual role role { get; set; }

        public virtual user user { get; set; }
    }
}
