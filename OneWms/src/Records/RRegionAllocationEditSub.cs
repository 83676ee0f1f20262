/*
 * Maps a row of rm_region_allocation_edit_sub in the rm schema as four text columns of length 191:
 * Num stored as a string, SubNumber, and the AllocationNo and ParentBatchNo keys that
 * RRegionAllocationEdit also holds.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_region_allocation_edit_sub; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_region_allocation_edit_sub", "rm")]
    public class RRegionAllocationEditSub : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string Num { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ParentBatchNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SubNumber { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string AllocationNo { get; set; }
    }
}
