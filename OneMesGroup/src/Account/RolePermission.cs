/*
 * Declares a link record for account_role_permission that pairs a role key with a permission id.
 * Unlike the other account records, it defines no implicit bool conversion.
 */
using Apewer;
using Apewer.Source;

namespace One.MesGroup.Account
{

    /// <summary>角色拥有的权限。</summary>
    [Table("account_role_permission", "mes_group")]
    public class RolePermission : RecordBase
    {

        [Column("role_key", ColumnType.NVarChar, 191)]
        public string RoleKey { get; set; }

        [Column("permission_id", ColumnType.NVarChar, 191)]
        public string PermissionID { get; set; }

    }

}
