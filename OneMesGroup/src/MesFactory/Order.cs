/*
 * Maps a sales order from MES, with its customer and power gear, to table ord of the mes_factory
 * schema; key, profile and flag come from FactoryRecord.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>订单：MES 中的销售订单及其数量。</summary>
    [Serializable]
    [Table("ord", "mes_factory")]
    public class Order : FactoryRecord
    {

        [Column("ord_code", ColumnType.NVarChar, 191)]
        public string ord_code { get; set; }

        [Column("ord_desc", ColumnType.NVarChar, 191)]
        public string ord_desc { get; set; }

        [Column("ord_customer", ColumnType.NVarChar, 191)]
        public string ord_customer { get; set; }

        /// <summary>
        /// The quantity columns from here to ord_salenum are stored as long.
        /// </summary>
        [Column("ord_total", ColumnType.Long)]
        public long ord_total { get; set; }

        [Column("ord_offline", ColumnType.Long)]
        public long ord_offline { get; set; }

        [Column("ord_online", ColumnType.Long)]
        public long ord_online { get; set; }

        [Column("ord_inbound", ColumnType.Long)]
        public long ord_inbound { get; set; }

        [Column("ord_salenum", ColumnType.Long)]
        public long ord_salenum { get; set; }

        [Column("ord_powergear", ColumnType.NVarChar, 191)]
        public string ord_powergear { get; set; }

    }

}
