/*
 * Maps a row of rm_region_allocation in the rm schema, holding an allocation's batch, material,
 * supplier, area and person fields. Every property is NVarChar of length 191, including Num, so
 * callers get quantities as text and must parse them before doing arithmetic.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_region_allocation; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_region_allocation", "rm")]
    public class RRegionAllocation : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string AllocationNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string BatchNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialNo { get; set; }

        /// <summary>
        /// Num is text here, and this class does not catch an empty or non-numeric value.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string Num { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ParentBatchNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SupplierBatchNumber { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SupplierName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string AllocationArea { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string AllocationPerson { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NoticeKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ReceivingArea { get; set; }

        /// <summary>
        /// Status is a string in this class, while RRegionAllocations maps the same table with an
        /// integer Status, so the two classes read one column as different types.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string Status { get; set; }
    }
}
