/*
 * Maps one rm_mesmetail_pbatch row, deriving from RmRecord: a parent batch's number and code, its
 * material code, name, description and type, the supplier and second supplier, and a stock return
 * key and number.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_mesmetail_pbatch; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_mesmetail_pbatch", "rm")]
    public class MesMetailPBatch : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string MaterialCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialDesc { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialTypeId { get; set; }

        /// <summary>
        /// PBatchNo and PBatchNumber are distinct columns.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string PBatchNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string PBatchNumber { get; set; }

        /// <summary>
        /// The only property here whose Column attribute names the column explicitly, as
        /// second_supplier_code, so renaming the property leaves the stored column name as it is.
        /// </summary>
        [Column("second_supplier_code", ColumnType.NVarChar, 191)]
        public string SecondSupplierCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockReturnKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockReturnNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SupplierId { get; set; }
    }
}
