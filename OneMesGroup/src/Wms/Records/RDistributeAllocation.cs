/*
 * Maps a head row of rm_distribute_allocation in the rm store: bill numbers, the apply date and
 * organization, owner types for calling in and out, the creator, a remark, an integer status and
 * type fields. Its DistributeAllocationDetail list carries no Column attribute and holds
 * RDistributeAllocationDetail rows, which in turn hold package-number rows.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_distribute_allocation; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_distribute_allocation", "rm")]
    public class RDistributeAllocation : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string allot_type { get; set; }

        /// <summary>
        /// apply_date is text, not a date type, so this class enforces no date format.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string apply_date { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string apply_org { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_in_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string callin_owner_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string callout_owner_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string create_username { get; set; }

        /// <summary>
        /// This list has no initializer, so it is null until set.
        /// </summary>
        public List<RDistributeAllocationDetail> DistributeAllocationDetail { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string remark { get; set; }

        [Column(ColumnType.Integer)]
        public int status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string type_of_goods { get; set; }
    }
}
