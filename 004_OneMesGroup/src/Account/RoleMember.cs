using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Account
{

    [Table("account_role_member", "mes_group")]
    public class RoleMember : RecordBase
    {
        [Column("RoleKey", ColumnType.NVarChar, 191)]
        public string RoleKey { get; set; }

        [Column("UserKey", ColumnType.NVarChar, 191)]
        public string UserKey { get; set; }

        public static implicit operator bool(RoleMember record) => record != null;
    }

}
