/*
 * Maps rows of storagetransferorderdetail (mes_group) onto a record with two double quantities,
 * nnum and oldnassistnum, and the text column vchangerate. It adds an implicit bool null check.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Poly
{

    [Table("storagetransferorderdetail", "mes_group")]
    public class StorageTransferOrderDetail : RecordBase
    {
        [Column("nnum", ColumnType.NVarChar, 191)]
        public double nnum { get; set; }

        [Column("oldnassistnum", ColumnType.NVarChar, 191)]
        public double oldnassistnum { get; set; }

        [Column("vchangerate", ColumnType.NVarChar, 191)]
        public string vchangerate { get; set; }

        public static implicit operator bool(StorageTransferOrderDetail record) => record != null;
    }

}
