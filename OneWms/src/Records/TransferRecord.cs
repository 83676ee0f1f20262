/*
 * Declares the table's columns through Column attributes, and every property is text of length
 * 191, Num and CreateTime included. Old and new values sit side by side: BatchNo with
 * NewBatchNumber, Location with NewLocation, and Warehouse with NewWarehouse. Four Ncc fields hold
 * codes and numbers as text.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_transfer_record; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_transfer_record", "rm")]
    public class TransferRecord : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string BatchNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NewBatchNumber { get; set; }

        /// <summary>
        /// Num is text, so a quantity must be parsed before arithmetic. Ordering by it goes by
        /// characters, so "100" comes before "20".
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string Num { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CreateTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ItemNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Location { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccInReturnNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccStorageMoveInCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccStorageMoveOutCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NewLocation { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NewWarehouse { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string PlantArea { get; set; }

        /// <summary>
        /// Status is text here, so comparisons against it are string comparisons.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string Status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string TransferNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Warehouse { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string WarehousePeo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccReturnNO { get; set; }
    }
}
