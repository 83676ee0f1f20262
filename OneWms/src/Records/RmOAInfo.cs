/*
 * Declares the table's columns through Column attributes. Every property is a text column of
 * length 191, so all values, the time and key fields included, are held as strings.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_oa_info; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_oa_info", "rm")]
    public class RmOAInfo : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string BusinessType { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string BusinessTypeCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string DocumentNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string PurchasingO { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ReceiptType { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ReceiptTypeCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string RecevingO { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string RecevingP { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string RecevingPkey { get; set; }

        /// <summary>
        /// RecevingTime is text rather than a date type, so ordering or comparing by it goes
        /// character by character: "10:05" sorts before "9:30" unless writers pad to a fixed width.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string RecevingTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SaleOrder { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Createkey { get; set; }
    }
}
