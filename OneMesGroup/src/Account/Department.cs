/*
 * Department model in account_department of the mes_group store, with code and caption text
 * columns and a non-null test usable as a bool.
 */
using Apewer.Source;

namespace One.MesGroup.Account
{

    /// <summary>账号的组织（部门）。</summary>
    [Table("account_department", "mes_group")]
    public class Department : RecordBase
    {
        [Column("code", ColumnType.NVarChar, 191)]
        public string Code { get; set; }

        [Column("caption", ColumnType.NVarChar, 191)]
        public string Caption { get; set; }

        public static implicit operator bool(Department record) => record != null;
    }

}
