/*
 * Links a role to a department by their keys in the departmentrole table. The implicit bool
 * conversion lets callers test a lookup result with if (record).
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Account
{

    /// <summary>部门绑定的角色。</summary>
    [Table("departmentrole", "mes_group")]
    public class DepartmentRole : RecordBase
    {
        [Column("department_key", ColumnType.NVarChar, 191)]
        public string DepartmentKey { get; set; }

        [Column("role_key", ColumnType.NVarChar, 191)]
        public string RoleKey { get; set; }

        public static implicit operator bool(DepartmentRole record) => record != null;
    }

}
