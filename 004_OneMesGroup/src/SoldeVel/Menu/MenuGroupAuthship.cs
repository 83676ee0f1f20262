using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.SoldeVel.Menu
{

    [Table("menu_group_authship", "mes_group")]
    public class MenuGroupAuthship : RecordBase
    {
        [Column("Component", ColumnType.NVarChar, 191)]
        public string Component { get; set; }

        [Column("IsShow", ColumnType.Long)]
        public int IsShow { get; set; }

        public static implicit operator bool(MenuGroupAuthship record) => record != null;
    }

}
