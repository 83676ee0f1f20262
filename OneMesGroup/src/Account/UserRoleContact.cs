/*
 * Declares a link record for user_role_contact. Each record gives one user one integer role id in
 * one profile, so several roles take several records.
 */
using Apewer.Source;

namespace One.MesGroup.Account
{

    /// <summary>用户在厂区（_profile，空为集团）的 MES 菜单角色。</summary>
    [Table("user_role_contact", "mes_group")]
    public class UserRoleContact : RecordBase
    {
        [Column("user_key", ColumnType.NVarChar, 191)]
        public string UserKey { get; set; }

        [Column("role_id", ColumnType.Integer)]
        public int RoleId { get; set; }

        [Column("_profile", ColumnType.NVarChar, 191)]
        public string Profile { get; set; }
    }

}
