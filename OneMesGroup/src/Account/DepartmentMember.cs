/*
 * Links a user to a department by storing both keys in account_department_member of the mes_group
 * store.
 */
using Apewer.Source;

namespace One.MesGroup.Account
{

    /// <summary>部门的成员。</summary>
    [Table("account_department_member", "mes_group")]
    public class DepartmentMember : RecordBase
    {
        [Column("department_key", ColumnType.NVarChar, 191)]
        public string DepartmentKey { get; set; }

        [Column("user_key", ColumnType.NVarChar, 191)]
        public string UserKey { get; set; }
    }

}
