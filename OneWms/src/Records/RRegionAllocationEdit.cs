/*
 * Maps a row of rm_region_allocation_edit in the rm schema: one allocation line with material,
 * supplier, batch, source stock and location, and time fields. All properties are NVarChar of
 * length 191, so Num and the time fields are kept as strings. Both this class and
 * RRegionAllocationEditSub carry AllocationNo and ParentBatchNo.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_region_allocation_edit; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_region_allocation_edit", "rm")]
    public class RRegionAllocationEdit : RmRecord
    {
        /// <summary>
        /// AgentSupplierId sits beside SupplierId, so one line can hold two supplier keys.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string AgentSupplierId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string AllocationNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialTypeId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Num { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OriginalBatchNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ParentBatchNo { get; set; }

        /// <summary>
        /// ProductionTime, TimeType and ValidTime are plain text, and nothing here parses or checks
        /// them as dates.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string ProductionTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SupplierBatchNumber { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SupplierId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string TimeType { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ValidTime { get; set; }

        /// <summary>
        /// BatchNo is its own column, apart from OriginalBatchNo, ParentBatchNo and
        /// SupplierBatchNumber.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string BatchNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string FromLocation { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string FromStock { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialDescribe { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SupplierName { get; set; }
    }
}
