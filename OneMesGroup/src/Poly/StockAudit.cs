/*
 * Maps rows of _poly_stockaudit (mes_group) onto a record that pairs a StockKey with a UserKey
 * under a Profile, all stored in lower-case snake_case columns. An implicit bool conversion serves
 * as a null test.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Poly
{

    [Table("_poly_stockaudit", "mes_group")]
    public class StockAudit : RecordBase
    {
        [Column("profile", ColumnType.NVarChar, 191)]
        public string Profile { get; set; }

        [Column("stock_key", ColumnType.NVarChar, 191)]
        public string StockKey { get; set; }

        [Column("user_key", ColumnType.NVarChar, 191)]
        public string UserKey { get; set; }

        public static implicit operator bool(StockAudit record) => record != null;
    }

}
