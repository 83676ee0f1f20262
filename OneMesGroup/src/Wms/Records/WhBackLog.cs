/*
 * Maps one wh_back_log row onto properties the Table and Column attributes tie to columns: pallet,
 * stock and location, user and transactor, order and work numbers, project, return type, time and
 * NCC outcome. Stock and location each appear three ways, as a long ID, a text key and a name.
 * Several properties name their columns explicitly in snake_case, so renaming them leaves the
 * columns alone.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_back_log; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_back_log", "wh")]
    public class WhBackLog : WhRecord
    {
        [Column(ColumnType.Integer)]
        public long ActionType { get; set; }

        [Column("back_stamp", ColumnType.NVarChar, 191)]
        public long BackStamp { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string BackTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Code { get; set; }

        /// <summary>
        /// LocationID, LocationKey and LocationName are set separately, and nothing here keeps them
        /// describing the same location; the same holds for StockID, StockKey and StockName.
        /// </summary>
        [Column(ColumnType.Long)]
        public long LocationID { get; set; }

        [Column("location_key", ColumnType.NVarChar, 191)]
        public string LocationKey { get; set; }

        [Column("location_name", ColumnType.NVarChar, 191)]
        public string LocationName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OrderNo { get; set; }

        [Column("pallet_key", ColumnType.NVarChar, 191)]
        public string PalletKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string PalletNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Project { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Remark { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ReturnType { get; set; }

        [Column(ColumnType.Long)]
        public long StockID { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockKey { get; set; }

        [Column("stock_name", ColumnType.NVarChar, 191)]
        public string StockName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string TransactorKey { get; set; }

        [Column("user_key", ColumnType.NVarChar, 191)]
        public string UserKey { get; set; }

        [Column("user_nick", ColumnType.NVarChar, 191)]
        public string UserNick { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string WorkNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccErrMsg { get; set; }

        /// <summary>
        /// NccResult is text here, while WhApply and WhDeliveryBatch hold it as an int, so values
        /// copied between them need a conversion, for example 1 to "1".
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string NccResult { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccReturnNO { get; set; }
    }
}
