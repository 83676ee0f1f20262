/*
 * Declares the table's columns through Column attributes, and every declared column is text of
 * length 191. CList is the one property without a Column attribute: it holds RmCBatch objects
 * alongside the row rather than in a column of its own.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_stock_return_pbatch; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_stock_return_pbatch", "rm")]
    public class RmPBatch : RmRecord
    {
        /// <summary>
        /// Carries no Column attribute, so unlike the other properties it is not declared as part
        /// of the table. It stays null until something assigns a list.
        /// </summary>
        public List<RmCBatch> CList { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string LocationId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string LocationName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialDesc { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialTypeId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string PBatchNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string PBatchNumber { get; set; }

        /// <summary>
        /// This is the only property here that passes an explicit column name to its attribute, so
        /// renaming the property leaves the mapped name second_supplier_code as it is.
        /// </summary>
        [Column("second_supplier_code", ColumnType.NVarChar, 191)]
        public string SecondSupplierCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stockKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stockName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockReturnKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockReturnNo { get; set; }

        /// <summary>
        /// SumNumber is text, so totals must be parsed before any arithmetic. Ordered as strings,
        /// "100" comes before "25".
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string SumNumber { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SupplierId { get; set; }
    }
}
