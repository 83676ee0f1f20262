/*
 * Declares the table's columns through Column attributes. Most properties are text of length 191,
 * and only NccOutResult and NccResult are integers. The Ncc fields form two groups, one with Out
 * in the name and one without, and each group has its own result, message, number and cgeneralhid
 * columns.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_stock_return; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_stock_return", "rm")]
    public class StockReturn : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string applicant { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string HandlerKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string HandlerName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccErrMsg { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccOutErrMsg { get; set; }

        [Column(ColumnType.Integer)]
        public int NccOutResult { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccOutReturnCgeneralhid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccOutReturnNO { get; set; }

        [Column(ColumnType.Integer)]
        public int NccResult { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccStockReturnNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccStoReturnCgeneralhid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NworkOrder { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OutReturnDepartment { get; set; }

        /// <summary>
        /// OutTime is text, so ordering by time works only if writers use one fixed-width format.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string OutTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string productCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Remark { get; set; }

        /// <summary>
        /// status is text here, unlike the int status of RmReturnBill, so a check such as status ==
        /// "1" is a string comparison and "01" would not match.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockReturnDepartment { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockReturnNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string workOrder { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Workshop { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string WorkshopName { get; set; }
    }
}
