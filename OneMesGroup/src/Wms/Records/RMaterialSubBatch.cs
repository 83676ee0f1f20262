/*
 * Maps one rm_material_sub_batch row onto properties tied to columns: a BatchId text reference, a
 * SubNumber, the quantities Num and StockNum, and int flags. RmRecord adds rm_profile and a bool
 * conversion that is true for any non-null instance.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_material_sub_batch; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_material_sub_batch", "rm")]
    public class RMaterialSubBatch : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string BatchId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CreateTime { get; set; }

        [Column(ColumnType.Integer)]
        public int IsValid { get; set; }

        /// <summary>
        /// Num and StockNum are independent doubles, and this class does not keep StockNum within
        /// Num.
        /// </summary>
        [Column]
        public double Num { get; set; }

        [Column]
        public double StockNum { get; set; }

        [Column(ColumnType.Integer)]
        public int StockOutStatus { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SubNumber { get; set; }
    }
}
