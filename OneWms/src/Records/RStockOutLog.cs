/*
 * Maps a row of rm_stock_out_log in the rm schema: one stock-out line with batch and sub-batch,
 * material, stock, unit and quantity fields, plus NccReturnNO, NccResult and NccErrMsg. Most
 * properties are NVarChar of length 191. StockOutQty and CastStockOutQty are doubles, and Status
 * and NccResult are integers. AreaCode, LineStockId, WorkOrder and the three Ncc fields also
 * appear on RStockOutLogMain.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_stock_out_log; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_stock_out_log", "rm")]
    public class RStockOutLog : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string AreaCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string BatchId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string BatchNumber { get; set; }

        /// <summary>
        /// CastStockOutQty names its column cast_stockout_qty and gives no type, so the library
        /// chooses the type for a double.
        /// </summary>
        [Column("cast_stockout_qty")]
        public double CastStockOutQty { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string castunit { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string castunitid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CreateTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string cunitid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string LineStockId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string LineStockName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccReturnNO { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OperatorCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OutTime { get; set; }

        /// <summary>
        /// parent_key is the only snake-case property in this class and must be used as written.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string parent_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ReceiptDocNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SecondSupplier { get; set; }

        /// <summary>
        /// Status is an Integer column here, unlike the string Status of RStockInLog.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int Status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockName { get; set; }

        [Column]
        public double StockOutQty { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SubBatchId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SubBatchNumber { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string unit { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string vchangerate { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string WorkOrder { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccErrMsg { get; set; }

        /// <summary>
        /// NccResult is an int with a bare Column attribute, whereas Status states
        /// ColumnType.Integer.
        /// </summary>
        [Column]
        public int NccResult { get; set; }
    }
}
