using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Account
{

    [Table("account_role_menu", "mes_group")]
    public class RoleMenu : RecordBase
    {
        public static implicit operator bool(RoleMenu record) => record != null;
    }

}
