/*
 * Declares a link record for account_role_menu that pairs one role key with one menu key, so each
 * menu a role may use takes its own record.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Account
{

    /// <summary>角色可用的菜单。</summary>
    [Table("account_role_menu", "mes_group")]
    public class RoleMenu : RecordBase
    {
        [Column("role_key", ColumnType.NVarChar, 191)]
        public string RoleKey { get; set; }

        [Column("menu_key", ColumnType.NVarChar, 191)]
        public string Menukey { get; set; }

        public static implicit operator bool(RoleMenu record) => record != null;
    }

}
