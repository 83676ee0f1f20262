using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.SoldeVel.Menu
{

    [Table("menu_permission", "mes_group")]
    public class MenuPermission : RecordBase
    {
        [Column("Component", ColumnType.NVarChar, 191)]
        public string Component { get; set; }

        [Column("Icon", ColumnType.NVarChar, 191)]
        public string Icon { get; set; }

        [Column("IsEdit", ColumnType.Long)]
        public bool IsEdit { get; set; }

        [Column("Name", ColumnType.NVarChar, 191)]
        public string Name { get; set; }

        [Column("Path", ColumnType.NVarChar, 191)]
        public string Path { get; set; }

        [Column("Redirect", ColumnType.NVarChar, 191)]
        public string Redirect { get; set; }

        [Column("Title", ColumnType.NVarChar, 191)]
        public string Title { get; set; }

        [Column("Type", ColumnType.Long)]
        public int Type { get; set; }

        public static implicit operator bool(MenuPermission record) => record != null;
    }

}
