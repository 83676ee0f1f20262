/*
 * Maps a row of _poly_variable: a named value stored as text, together with a field and with keys
 * for a factory and a user. All five columns are strings of up to 191 characters.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup
{

    [Table("_poly_variable", "mes_group")]
    public class Variable : RecordBase
    {
        [Column("_factory", ColumnType.NVarChar, 191)]
        public string FactoryKey { get; set; }

        [Column("_field", ColumnType.NVarChar, 191)]
        public string Field { get; set; }

        [Column("_name", ColumnType.NVarChar, 191)]
        public string Name { get; set; }

        [Column("_user", ColumnType.NVarChar, 191)]
        public string UserKey { get; set; }

        [Column("_value", ColumnType.NVarChar, 191)]
        public string Value { get; set; }

        /// <summary>
        /// Lets a record stand in a condition: null is false and any instance is true.
        /// </summary>
        public static implicit operator bool(Variable record) => record != null;
    }

}
