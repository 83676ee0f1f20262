/*
 * Maps rows of shippingdataforsaleproduct (mes_group) onto a record. It holds the text columns
 * batch_no, code, customer, customer_code, ord_no, materialCode, htlx, kjddjmid, dbilldate,
 * realTime and vchangerate, and two double quantities. An implicit bool conversion tests for null.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Poly
{

    [Table("shippingdataforsaleproduct", "mes_group")]
    public class ShippingDataForSaleProduct : RecordBase
    {
        [Column("batch_no", ColumnType.NVarChar, 191)]
        public string batch_no { get; set; }

        [Column("castunitid", ColumnType.NVarChar, 191)]
        public string castunitid { get; set; }

        [Column("code", ColumnType.NVarChar, 191)]
        public string code { get; set; }

        [Column("cunitid", ColumnType.NVarChar, 191)]
        public string cunitid { get; set; }

        [Column("customer", ColumnType.NVarChar, 191)]
        public string customer { get; set; }

        [Column("customer_code", ColumnType.NVarChar, 191)]
        public string customer_code { get; set; }

        /// <summary>
        /// dbilldate and realTime are held as text, so comparisons on them are string comparisons
        /// and depend on a consistent format.
        /// </summary>
        [Column("dbilldate", ColumnType.NVarChar, 191)]
        public string dbilldate { get; set; }

        [Column("htlx", ColumnType.NVarChar, 191)]
        public string htlx { get; set; }

        [Column("kjddjmid", ColumnType.NVarChar, 191)]
        public string kjddjmid { get; set; }

        [Column("materialCode", ColumnType.NVarChar, 191)]
        public string materialCode { get; set; }

        [Column("nassistnum", ColumnType.NVarChar, 191)]
        public double nassistnum { get; set; }

        /// <summary>
        /// Spelled nccReturnNo, while GetSalesOutReceiptDetail and ReceiptOfFinishedGoodsDetail use
        /// nccReturnNO; code copying between these records must map each spelling explicitly.
        /// </summary>
        [Column("nccReturnNo", ColumnType.NVarChar, 191)]
        public string nccReturnNo { get; set; }

        [Column("nnum", ColumnType.NVarChar, 191)]
        public double nnum { get; set; }

        [Column("ord_no", ColumnType.NVarChar, 191)]
        public string ord_no { get; set; }

        [Column("realTime", ColumnType.NVarChar, 191)]
        public string realTime { get; set; }

        [Column("vchangerate", ColumnType.NVarChar, 191)]
        public string vchangerate { get; set; }

        /// <summary>
        /// Any non-null instance is true and null is false.
        /// </summary>
        public static implicit operator bool(ShippingDataForSaleProduct record) => record != null;
    }

}
