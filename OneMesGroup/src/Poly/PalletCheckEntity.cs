/*
 * Maps rows of the pallet_check table (mes_group) onto a record. The property CheckNbr is bound to
 * the column check_nbr, while each of the other properties uses its own name as the column name.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Poly
{

    [Table("pallet_check", "mes_group")]
    public class PalletCheckEntity : RecordBase
    {
        [Column("AppLicant", ColumnType.NVarChar, 191)]
        public string AppLicant { get; set; }

        [Column("check_nbr", ColumnType.NVarChar, 191)]
        public string CheckNbr { get; set; }

        /// <summary>
        /// CreateTime is a plain long rather than a DateTime, so callers store and compare it as an
        /// integer.
        /// </summary>
        [Column("CreateTime", ColumnType.Long)]
        public long CreateTime { get; set; }

        [Column("Profile", ColumnType.NVarChar, 191)]
        public string Profile { get; set; }

        public static implicit operator bool(PalletCheckEntity record) => record != null;
    }

}
