using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Poly
{

    [Table("plantlevel", "mes_group")]
    public class PlantLevel : RecordBase
    {
        [Column("categoryName", ColumnType.NVarChar, 191)]
        public string categoryName { get; set; }

        [Column("factoryKey", ColumnType.NVarChar, 191)]
        public string factoryKey { get; set; }

        [Column("Grade", ColumnType.NVarChar, 191)]
        public string Grade { get; set; }

        public static implicit operator bool(PlantLevel record) => record != null;
    }

}
