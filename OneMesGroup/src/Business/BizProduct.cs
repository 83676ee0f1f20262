/*
 * Declares a product record for the bizproduct table with a code, a description and an NccPk
 * value, all NVarChar 191 strings, plus an implicit bool test for non-null.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Business
{

    [Table("bizproduct", "mes_group")]
    public class BizProduct : RecordBase
    {
        [Column("Code", ColumnType.NVarChar, 191)]
        public string Code { get; set; }

        [Column("Describe", ColumnType.NVarChar, 191)]
        public string Describe { get; set; }

        [Column("NccPk", ColumnType.NVarChar, 191)]
        public string NccPk { get; set; }

        public static implicit operator bool(BizProduct record) => record != null;
    }

}
