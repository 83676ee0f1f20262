/*
 * Maps a row of rm_distribute_allocation_package_no: one package, with its package number, batch
 * fields, material code, name and spec, and grading values such as grade, color, eff, power and
 * ocv. Every column here is text.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_distribute_allocation_package_no; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_distribute_allocation_package_no", "rm")]
    public class RDistributeAllocationPackageNo : RmRecord
    {
        /// <summary>
        /// batch_key, batch_no and batch_number are three separate text columns; none of them is
        /// derived from another in this class.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string batch_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string batch_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string batch_number { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string color { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string eff { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string material_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string material_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string material_spec { get; set; }

        /// <summary>
        /// number is text here, unlike the double number column of RMMaterialSaleDetail.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string number { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ocv { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string package_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string parent_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string power { get; set; }
    }
}
