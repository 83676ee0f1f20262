/*
 * Maps each stock-in call record onto peldanor_stock_in_log in mes_group. It holds the pallet,
 * lot, location, stock, user and salesman ids sent, a long Stamp, and ResponseOk and ResponseEx
 * for the reply.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Peldanor
{

    /// <summary>入库到 ERP 的调用记录。</summary>
    [Table("peldanor_stock_in_log", "mes_group")]
    public class PeldanorStockInLog : RecordBase
    {
        [Column("location_id", ColumnType.NVarChar, 191)]
        public string LocationId { get; set; }

        [Column("lot_no", ColumnType.NVarChar, 191)]
        public string LotNo { get; set; }

        [Column("lucid", ColumnType.NVarChar, 191)]
        public string Lucid { get; set; }

        [Column("pallet_nbr", ColumnType.NVarChar, 191)]
        public string PalletNbr { get; set; }

        [Column("profile", ColumnType.NVarChar, 191)]
        public string Profile { get; set; }

        /// <summary>
        /// NText has no 191-character limit, unlike every other text column of this table.
        /// </summary>
        [Column("response_ex", ColumnType.NText)]
        public string ResponseEx { get; set; }

        [Column("response_ok", ColumnType.Long)]
        public long ResponseOk { get; set; }

        [Column("salesman_id", ColumnType.NVarChar, 191)]
        public string SalesmanId { get; set; }

        [Column("stamp", ColumnType.Long)]
        public long Stamp { get; set; }

        [Column("stock_id", ColumnType.NVarChar, 191)]
        public string StockId { get; set; }

        [Column("user_id", ColumnType.NVarChar, 191)]
        public string UserId { get; set; }
    }

}
