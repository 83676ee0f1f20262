/*
 * Maps a row of menu_group_authship: one component of a menu group, with an integer IsShow flag.
 */
using Apewer.Source;

namespace One.SoldeVel.Menu
{

    /// <summary>菜单组中可见的组件。</summary>
    [Table("menu_group_authship", "mes_group")]
    public class MenuGroupAuthship : RecordBase
    {
        /// <summary>
        /// Holds the Id of the MenuGroup that this component belongs to.
        /// </summary>
        [Column("menu_group_id", ColumnType.Integer)]
        public int MenuGroupId { get; set; }

        [Column("component", ColumnType.NVarChar, 191)]
        public string Component { get; set; }

        [Column("is_show", ColumnType.Integer)]
        public int IsShow { get; set; }

        public static implicit operator bool(MenuGroupAuthship record) => record != null;
    }

}
