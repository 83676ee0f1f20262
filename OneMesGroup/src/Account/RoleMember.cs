/*
 * Declares a link record for account_role_member that pairs one role key with one user key, so a
 * user in several roles needs one record per role.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Account
{

    /// <summary>角色的成员。</summary>
    [Table("account_role_member", "mes_group")]
    public class RoleMember : RecordBase
    {
        [Column("role_key", ColumnType.NVarChar, 191)]
        public string RoleKey { get; set; }

        [Column("user_key", ColumnType.NVarChar, 191)]
        public string UserKey { get; set; }

        public static implicit operator bool(RoleMember record) => record != null;
    }

}
