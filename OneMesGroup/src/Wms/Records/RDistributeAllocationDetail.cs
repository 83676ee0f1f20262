/*
 * Maps a detail row of rm_distribute_allocation_detail: one material line of an allocation. It
 * holds a quantity, units and a rate, batch and grading values, and paired call-out and call-in
 * fields for organization, stock, owner and inventory status. Its RDistributeAllocationPackageNo
 * list has no Column attribute and holds the package rows of the line.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_distribute_allocation_detail; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_distribute_allocation_detail", "rm")]
    public class RDistributeAllocationDetail : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string AgentSupplierId { get; set; }

        /// <summary>
        /// apply_number is the only numeric column here, a double with a bare Column attribute;
        /// every other column is text.
        /// </summary>
        [Column]
        public double apply_number { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string astunit_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string batch_no { get; set; }

        /// <summary>
        /// The call-in and call-out sides each carry an org, a stock, an owner code and type, and
        /// an inventory status, so the two sides of the line are described by matching field sets.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string callin_inventory_status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string callin_org { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string callin_owner_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string callin_owner_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string callin_stock { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string callout_inventory_status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string callout_org { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string callout_owner_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string callout_owner_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string callout_stock { get; set; }

        /// <summary>
        /// change_rate, efficient and valid_days are text, so numeric values arrive as strings and
        /// must be parsed before arithmetic.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string change_rate { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string color { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string current_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string efficient { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string final_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string line_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string material_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string parent_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string power_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string production_time { get; set; }

        /// <summary>
        /// The package list shares its name with its element type and is null until set.
        /// </summary>
        public List<RDistributeAllocationPackageNo> RDistributeAllocationPackageNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string remark { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SupplierId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string unit_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string valid_days { get; set; }
    }
}
