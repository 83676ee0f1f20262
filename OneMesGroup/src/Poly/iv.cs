/*
 * Maps rows of the iv table in the mes_group store onto a record whose eight columns are all
 * stored as NVarChar text of up to 191 characters.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Poly
{

    [Table("iv", "mes_group")]
    public class iv : RecordBase
    {
        [Column("Ff", ColumnType.NVarChar, 191)]
        public string Ff { get; set; }

        [Column("Ipm", ColumnType.NVarChar, 191)]
        public string Ipm { get; set; }

        [Column("Isc", ColumnType.NVarChar, 191)]
        public string Isc { get; set; }

        [Column("Pmax", ColumnType.NVarChar, 191)]
        public string Pmax { get; set; }

        [Column("Profile", ColumnType.NVarChar, 191)]
        public string Profile { get; set; }

        /// <summary>
        /// The stored column is serial_nbr, not the property name.
        /// </summary>
        [Column("serial_nbr", ColumnType.NVarChar, 191)]
        public string SerialNbr { get; set; }

        [Column("Voc", ColumnType.NVarChar, 191)]
        public string Voc { get; set; }

        [Column("Vpm", ColumnType.NVarChar, 191)]
        public string Vpm { get; set; }

        /// <summary>
        /// Lets a record be tested directly as a condition, for example if (!record), which is
        /// false only for null.
        /// </summary>
        public static implicit operator bool(iv record) => record != null;
    }

}
