using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.SoldeVel.Menu
{

    [Table("menu_group_relationship", "mes_group")]
    public class MenuGroupRelationship : RecordBase
    {
        [Column("Component", ColumnType.NVarChar, 191)]
        public string Component { get; set; }

        [Column("CustomTitle", ColumnType.NVarChar, 191)]
        public string CustomTitle { get; set; }

        [Column("Id", ColumnType.Long)]
        public int Id { get; set; }

        [Column("IsEdit", ColumnType.Long)]
        public int IsEdit { get; set; }

        [Column("IsShow", ColumnType.Long)]
        public int IsShow { get; set; }

        [Column("MenuGroupId", ColumnType.Long)]
        public int MenuGroupId { get; set; }

        [Column("MenuType", ColumnType.Long)]
        public int MenuType { get; set; }

        [Column("ParentId", ColumnType.Long)]
        public int ParentId { get; set; }

        public static implicit operator bool(MenuGroupRelationship record) => record != null;
    }

}
