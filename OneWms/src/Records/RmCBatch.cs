/*
 * Maps a row of rm_stock_return_cbatch in the rm schema, which holds CBatchNo and CBatchNumber
 * next to PBatchKey and PBatchNo, under a StockReturnKey and StockReturnNo. All properties are
 * NVarChar of length 191.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_stock_return_cbatch; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_stock_return_cbatch", "rm")]
    public class RmCBatch : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string CBatchNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CBatchNumber { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string PBatchKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string PBatchNo { get; set; }

        /// <summary>
        /// SecondSupplierCode is the only property here that names its column explicitly, as
        /// second_supplier_code.
        /// </summary>
        [Column("second_supplier_code", ColumnType.NVarChar, 191)]
        public string SecondSupplierCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockReturnKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockReturnNo { get; set; }
    }
}
