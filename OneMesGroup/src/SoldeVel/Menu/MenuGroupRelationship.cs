/*
 * Maps a row of menu_group_relationship, which places one component of a menu group in a tree:
 * ParentId refers to another row's Id, and MenuGroupId ties the row to its MenuGroup.
 */
using Apewer.Source;

namespace One.SoldeVel.Menu
{

    /// <summary>菜单组的布局：每个组件在菜单树中的位置。</summary>
    [Table("menu_group_relationship", "mes_group")]
    public class MenuGroupRelationship : RecordBase
    {
        [Column("id", ColumnType.Integer)]
        public int Id { get; set; }

        /// <summary>
        /// Refers to the Id of another row of this same table, which is how the tree is built.
        /// </summary>
        [Column("parent_id", ColumnType.Integer)]
        public int ParentId { get; set; }

        [Column("menu_group_id", ColumnType.Integer)]
        public int MenuGroupId { get; set; }

        [Column("component", ColumnType.NVarChar, 191)]
        public string Component { get; set; }

        /// <summary>
        /// This is a per-group title for the component; MenuPermission carries a Title of its own.
        /// </summary>
        [Column("custom_title", ColumnType.NVarChar, 191)]
        public string CustomTitle { get; set; }

        [Column("menu_type", ColumnType.Integer)]
        public int MenuType { get; set; }

        [Column("is_show", ColumnType.Integer)]
        public int IsShow { get; set; }

        /// <summary>
        /// Unlike MenuGroup.IsEdit, this flag is stored and exposed as an int rather than a bool.
        /// </summary>
        [Column("is_edit", ColumnType.Integer)]
        public int IsEdit { get; set; }

        public static implicit operator bool(MenuGroupRelationship record) => record != null;
    }

}
