/*
 * Maps one rm_stock_location row onto properties tied to columns: a location name, rule text,
 * district, status, a StockId text reference and an old_id number. RmRecord adds rm_profile and a
 * bool conversion that is true for any non-null instance.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_stock_location; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_stock_location", "rm")]
    public class RStockLocation : RmRecord
    {
        /// <summary>
        /// As in RStock, the column is named old_id explicitly, independent of the property name
        /// OldID.
        /// </summary>
        [Column("old_id", ColumnType.Long)]
        public long OldID { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Creator { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ERPDistrict { get; set; }

        [Column(ColumnType.Long)]
        public long FullNumber { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string LocationName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string RuleString { get; set; }

        [Column(ColumnType.Integer)]
        public int Status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockId { get; set; }
    }
}
