/*
 * Maps rm_region_allocation in the rm schema, the same table as RRegionAllocation, but through a
 * different set of properties: status, areas, allocation person, notice key, stock and location
 * ids, and receiving details. Status is an Integer column here, where RRegionAllocation declares
 * it as a string.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_region_allocation; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_region_allocation", "rm")]
    public class RRegionAllocations : RmRecord
    {
        [Column(ColumnType.Integer)]
        public int Status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string AllocationArea { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string AllocationNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string AllocationPerson { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NoticeKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ReceivingArea { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string LocationId { get; set; }

        /// <summary>
        /// ReceivingTime is stored as text of length 191, not as a date type.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string ReceivingTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ReceivingId { get; set; }
    }
}
