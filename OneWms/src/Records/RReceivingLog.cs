/*
 * Maps one row of rm_receiving_log, in the rm schema, to properties through the Apewer.Source
 * Table and Column attributes, so the warehouse code can read and write receiving entries as
 * objects. Text fields are declared as NVarChar of length 191, while the four quantity fields are
 * doubles.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_receiving_log; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_receiving_log", "rm")]
    public class RReceivingLog : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string AllocationNo { get; set; }

        /// <summary>
        /// CreateTime is held as text rather than a date, so the column compares and sorts as a
        /// string.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string CreateTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CreateUser { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string DateStr { get; set; }

        /// <summary>
        /// FormerReceiveNum, Num, ReceiveNum and StockNum are doubles with a bare Column attribute,
        /// which leaves the column type to the library.
        /// </summary>
        [Column]
        public double FormerReceiveNum { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialTypeId { get; set; }

        [Column]
        public double Num { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Number { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OriginalBatchNo { get; set; }

        [Column]
        public double ReceiveNum { get; set; }

        [Column]
        public double StockNum { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SubNumber { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SupplierBatchNumber { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SupplierId { get; set; }

        /// <summary>
        /// WaterCode is nullable and is the only property in this class without a Column attribute.
        /// </summary>
        public int? WaterCode { get; set; }
    }
}
