/*
 * Maps one row of the getsalesoutreceiptdetail table, tagged mes_group, onto a RecordBase record
 * through the Table and Column attributes. Each property is bound to the column of the same name,
 * and the text columns are declared NVarChar with a length of 191. The three quantities
 * nassistnum, nnum and pallet_qty are held as double values. An implicit bool conversion lets
 * callers test a looked-up record for null directly.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Poly
{

    [Table("getsalesoutreceiptdetail", "mes_group")]
    public class GetSalesOutReceiptDetail : RecordBase
    {
        [Column("agency_supplier_code", ColumnType.NVarChar, 191)]
        public string agency_supplier_code { get; set; }

        [Column("bill_no", ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        [Column("castunitid", ColumnType.NVarChar, 191)]
        public string castunitid { get; set; }

        [Column("cbizid", ColumnType.NVarChar, 191)]
        public string cbizid { get; set; }

        [Column("cdptid", ColumnType.NVarChar, 191)]
        public string cdptid { get; set; }

        [Column("cmaterialoid", ColumnType.NVarChar, 191)]
        public string cmaterialoid { get; set; }

        [Column("cunitid", ColumnType.NVarChar, 191)]
        public string cunitid { get; set; }

        [Column("cwarehouseid", ColumnType.NVarChar, 191)]
        public string cwarehouseid { get; set; }

        /// <summary>
        /// dbilldate and realTime are kept as text, so sorting or range filters on them compare
        /// strings, not times; they only agree with time order if every row uses the same
        /// fixed-width format.
        /// </summary>
        [Column("dbilldate", ColumnType.NVarChar, 191)]
        public string dbilldate { get; set; }

        /// <summary>
        /// The column is named key, which is a reserved word in MySQL, so hand-written SQL against
        /// this table has to quote it.
        /// </summary>
        [Column("key", ColumnType.NVarChar, 191)]
        public string key { get; set; }

        [Column("nassistnum", ColumnType.NVarChar, 191)]
        public double nassistnum { get; set; }

        [Column("nccReturnNO", ColumnType.NVarChar, 191)]
        public string nccReturnNO { get; set; }

        [Column("nnum", ColumnType.NVarChar, 191)]
        public double nnum { get; set; }

        [Column("pallet_qty", ColumnType.NVarChar, 191)]
        public double pallet_qty { get; set; }

        [Column("pk_org", ColumnType.NVarChar, 191)]
        public string pk_org { get; set; }

        [Column("realTime", ColumnType.NVarChar, 191)]
        public string realTime { get; set; }

        [Column("supplier_code", ColumnType.NVarChar, 191)]
        public string supplier_code { get; set; }

        [Column("vchangerate", ColumnType.NVarChar, 191)]
        public string vchangerate { get; set; }

        /// <summary>
        /// Any non-null instance converts to true, even one with every field unset; null converts
        /// to false.
        /// </summary>
        public static implicit operator bool(GetSalesOutReceiptDetail record) => record != null;
    }

}
