/*
 * Maps a row of menu_permission: one component with its route fields (path, name, redirect), its
 * icon and title, a Type that marks the special menus, and an IsEdit flag.
 */
using Apewer.Source;

namespace One.SoldeVel.Menu
{

    /// <summary>菜单（功能组件与路由）。</summary>
    [Table("menu_permission", "mes_group")]
    public class MenuPermission : RecordBase
    {
        /// <summary>
        /// MenuGroupAuthship and MenuGroupRelationship store this same component value in their own
        /// component columns.
        /// </summary>
        [Column("component", ColumnType.NVarChar, 191)]
        public string Component { get; set; }

        [Column("icon", ColumnType.NVarChar, 191)]
        public string Icon { get; set; }

        [Column("redirect", ColumnType.NVarChar, 191)]
        public string Redirect { get; set; }

        [Column("path", ColumnType.NVarChar, 191)]
        public string Path { get; set; }

        [Column("name", ColumnType.NVarChar, 191)]
        public string Name { get; set; }

        [Column("title", ColumnType.NVarChar, 191)]
        public string Title { get; set; }

        /// <summary>特殊菜单区分：-1 看板菜单，0 设置页面菜单。</summary>
        [Column("type", ColumnType.Integer)]
        public int Type { get; set; }

        /// <summary>
        /// Declared bool, though the column is an Integer, as in MenuGroup.
        /// </summary>
        [Column("is_edit", ColumnType.Integer)]
        public bool IsEdit { get; set; }

        public static implicit operator bool(MenuPermission record) => record != null;
    }

}
