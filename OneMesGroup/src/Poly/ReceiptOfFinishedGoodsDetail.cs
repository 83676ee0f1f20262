/*
 * Maps rows of receiptoffinishedgoodsdetail (mes_group) onto a record, one property per column of
 * the same name. The text columns run up to 191 characters and include sale_order, workorder,
 * project, applyid and vtrantypecode. nassistnum and nnum are held as doubles. An implicit bool
 * conversion gives a one-step null check.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Poly
{

    [Table("receiptoffinishedgoodsdetail", "mes_group")]
    public class ReceiptOfFinishedGoodsDetail : RecordBase
    {
        [Column("applyid", ColumnType.NVarChar, 191)]
        public string applyid { get; set; }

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

        [Column("cvendorid", ColumnType.NVarChar, 191)]
        public string cvendorid { get; set; }

        /// <summary>
        /// dbilldate and realTime are strings, so ordering by them is string ordering; this only
        /// matches time order if every row uses the same format.
        /// </summary>
        [Column("dbilldate", ColumnType.NVarChar, 191)]
        public string dbilldate { get; set; }

        /// <summary>
        /// The column name key is reserved in MySQL, so raw SQL on this table must quote it.
        /// </summary>
        [Column("key", ColumnType.NVarChar, 191)]
        public string key { get; set; }

        [Column("nassistnum", ColumnType.NVarChar, 191)]
        public double nassistnum { get; set; }

        /// <summary>
        /// The column is spelled nccReturnNO here but nccReturnNo in ShippingDataForSaleProduct, so
        /// SQL joining the two must use each table's own spelling.
        /// </summary>
        [Column("nccReturnNO", ColumnType.NVarChar, 191)]
        public string nccReturnNO { get; set; }

        [Column("nnum", ColumnType.NVarChar, 191)]
        public double nnum { get; set; }

        [Column("pk_org", ColumnType.NVarChar, 191)]
        public string pk_org { get; set; }

        [Column("project", ColumnType.NVarChar, 191)]
        public string project { get; set; }

        [Column("realTime", ColumnType.NVarChar, 191)]
        public string realTime { get; set; }

        [Column("sale_order", ColumnType.NVarChar, 191)]
        public string sale_order { get; set; }

        [Column("vchangerate", ColumnType.NVarChar, 191)]
        public string vchangerate { get; set; }

        [Column("vtrantypecode", ColumnType.NVarChar, 191)]
        public string vtrantypecode { get; set; }

        [Column("workorder", ColumnType.NVarChar, 191)]
        public string workorder { get; set; }

        /// <summary>
        /// A null record converts to false and any instance to true, regardless of its field
        /// values.
        /// </summary>
        public static implicit operator bool(ReceiptOfFinishedGoodsDetail record) => record != null;
    }

}
