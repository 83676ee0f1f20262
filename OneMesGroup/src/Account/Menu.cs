/*
 * Menu entry model in account_menu of the mes_group store. It holds caption, name, a path of up to
 * 255 characters and an Integer enabled column read as long. The bool conversion is true for any
 * non-null record.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Account
{

    /// <summary>前端上传的菜单项；Domain 与 Id 确定一项。</summary>
    [Table("account_menu", "mes_group")]
    public class Menu : RecordBase
    {
        [Column("domain", ColumnType.NVarChar, 191)]
        public string Domain { get; set; }

        [Column("id", ColumnType.NVarChar, 191)]
        public string Id { get; set; }

        [Column("caption", ColumnType.NVarChar, 191)]
        public string Caption { get; set; }

        [Column("name", ColumnType.NVarChar, 191)]
        public string Name { get; set; }

        [Column("path", ColumnType.NVarChar, 255)]
        public string Path { get; set; }

        [Column("enabled", ColumnType.Integer)]
        public long Enabled { get; set; }

        public static implicit operator bool(Menu record) => record != null;
    }

}
