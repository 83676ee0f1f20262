/*
 * Maps role rows in mes_group: a role name, its menu group, an edit flag and a factory flag.
 */
using Apewer;
using Apewer.Source;

namespace One.MesGroup.Menu
{

    /// <summary>菜单角色（旧表 role，由 Migrate 转移到 account_role）。</summary>
    [Table("role", "mes_group")]
    public class Role : RecordBase
    {

        [Column("id", ColumnType.Long)]
        public int Id { get; set; }

        [Column("role_name", ColumnType.NVarChar, 191)]
        public string RoleName { get; set; }

        [Column("menu_group_id", ColumnType.Long)]
        public int MenuGroupId { get; set; }

        /// <summary>
        /// A bool held in a Long column.
        /// </summary>
        [Column("is_edit", ColumnType.Long)]
        public bool IsEdit { get; set; }

        /// <summary>
        /// Kept as an int, unlike IsEdit, although both columns are Long.
        /// </summary>
        [Column("is_factory", ColumnType.Long)]
        public int isFactory { get; set; }

        public static implicit operator bool(Role record) => record != null;

    }

}
