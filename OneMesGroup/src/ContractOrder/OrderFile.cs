/*
 * Maps rows of biz_sale_file in mes_group by bill_key. Any non-null record converts to true for
 * direct tests.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.ContractOrder
{

    [Table("biz_sale_file", "mes_group")]
    public class OrderFile : RecordBase
    {
        [Column("bill_key", ColumnType.NVarChar, 191)]
        public string bill_key { get; set; }

        public static implicit operator bool(OrderFile record) => record != null;
    }

}
