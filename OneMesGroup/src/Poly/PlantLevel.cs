/*
 * Maps rows of _plant_level (mes_group) onto a record. As in Source and Sync, the column names
 * carry a leading underscore (_category_name, _factory_key, _grade), and the property names drop
 * it.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Poly
{

    [Table("_plant_level", "mes_group")]
    public class PlantLevel : RecordBase
    {
        [Column("_category_name", ColumnType.NVarChar, 191)]
        public string categoryName { get; set; }

        [Column("_factory_key", ColumnType.NVarChar, 191)]
        public string factoryKey { get; set; }

        [Column("_grade", ColumnType.NVarChar, 191)]
        public string Grade { get; set; }

        public static implicit operator bool(PlantLevel record) => record != null;
    }

}
