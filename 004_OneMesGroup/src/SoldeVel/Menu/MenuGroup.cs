using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.SoldeVel.Menu
{

    [Table("menu_group", "mes_group")]
    public class MenuGroup : RecordBase
    {
        [Column("GroupName", ColumnType.NVarChar, 191)]
        public string GroupName { get; set; }

        [Column("Id", ColumnType.NVarChar, 191)]
        public string Id { get; set; }

        [Column("IsEdit", ColumnType.NVarChar, 191)]
        public string IsEdit { get; set; }

        public static implicit operator bool(MenuGroup record) => record != null;
    }

}
