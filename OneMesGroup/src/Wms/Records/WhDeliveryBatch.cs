/*
 * Maps one wh_delivery_batch row onto properties the Table and Column attributes tie to columns:
 * order and contract, customer, material, grades, quantities, delivery text and NCC outcome.
 * Several columns are named explicitly in snake_case, so those properties can be renamed without
 * moving their columns. The class can also hold a list of WhDeliveryBatchDetail objects, which has
 * no Column attribute.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_delivery_batch; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_delivery_batch", "wh")]
    public class WhDeliveryBatch : WhRecord
    {
        /// <summary>
        /// batch_detail is null on a new instance and is not declared as a column, so code that
        /// needs the details must fill it.
        /// </summary>
        public List<WhDeliveryBatchDetail> batch_detail { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string batch_no { get; set; }

        [Column("bill_no", ColumnType.NVarChar, 191)]
        public string BillNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Color { get; set; }

        [Column("contract_no", ColumnType.NVarChar, 191)]
        public string ContractNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CurrentGrade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Customer { get; set; }

        [Column("customer_code", ColumnType.NVarChar, 191)]
        public string CustomerCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string DeliveryNeed { get; set; }

        [Column("discrip_tionOf_goods", ColumnType.NVarChar, 191)]
        public string DiscripTionOfGoods { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string erp_ship_to { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string FinalGrade { get; set; }

        [Column(ColumnType.Long)]
        public long fpqty { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string htlx { get; set; }

        /// <summary>
        /// IsGift is a long with an untyped Column, whereas RmNoticeOfArrivalDetail keeps is_gift
        /// as an int, so copying from here to there needs an explicit cast.
        /// </summary>
        [Column]
        public long IsGift { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string kjddjmid { get; set; }

        [Column("material_code", ColumnType.NVarChar, 191)]
        public string MaterialCode { get; set; }

        /// <summary>
        /// Number is a long, so it holds whole counts only, while Power beside it is a double.
        /// </summary>
        [Column(ColumnType.Long)]
        public long Number { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ord_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ord_no { get; set; }

        [Column]
        public double Power { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string predict_delivery_time { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ruleString { get; set; }

        [Column(ColumnType.Integer)]
        public int status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ywy { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccErrMsg { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccReturnNO { get; set; }

        /// <summary>
        /// NccResult is an int here, and NccReturnNO and NccErrMsg are text; a new instance holds 0
        /// and null in them.
        /// </summary>
        [Column]
        public int NccResult { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string workorder { get; set; }
    }
}
