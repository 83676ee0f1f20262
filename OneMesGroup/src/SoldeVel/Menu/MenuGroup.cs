/*
 * Maps a row of menu_group in mes_group to a record holding a group's name and its IsEdit flag.
 */
using Apewer.Source;

namespace One.SoldeVel.Menu
{

    /// <summary>菜单组；IsEdit 为 false 的组是默认布局。</summary>
    [Table("menu_group", "mes_group")]
    public class MenuGroup : RecordBase
    {
        [Column("id", ColumnType.Integer)]
        public int Id { get; set; }

        [Column("group_name", ColumnType.NVarChar, 191)]
        public string GroupName { get; set; }

        /// <summary>
        /// Declared bool, though the column is an Integer.
        /// </summary>
        [Column("is_edit", ColumnType.Integer)]
        public bool IsEdit { get; set; }

        /// <summary>
        /// Lets a record stand in a condition: null is false and any instance is true.
        /// </summary>
        public static implicit operator bool(MenuGroup record) => record != null;
    }

}
