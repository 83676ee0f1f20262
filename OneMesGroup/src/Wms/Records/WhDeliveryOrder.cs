/*
 * Maps one row of wh_delivery_ord: a delivery order's customer, goods, grades, power, quantity and
 * delivery timing, plus integer status fields. Text columns hold up to 191 characters, and
 * BusinessType, delivery_time and power carry bare Column attributes with no explicit type.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_delivery_ord; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_delivery_ord", "wh")]
    public class WhDeliveryOrder : WhRecord
    {
        [Column]
        public long BusinessType { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Color { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string contract_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CreatedLucid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string current_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string customer { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string customer_code { get; set; }

        /// <summary>
        /// delivery_time is stored as a long and delivery_time_str separately as text; nothing in
        /// this class keeps the two in step.
        /// </summary>
        [Column]
        public long delivery_time { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string delivery_time_str { get; set; }

        [Column(ColumnType.Integer)]
        public int delivery_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string erp_ship_to { get; set; }

        [Column(ColumnType.Integer)]
        public int erp_status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string final_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string goodsCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string goodsDesc { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string IsOEM { get; set; }

        [Column(ColumnType.Long)]
        public long number { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string only_number { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ord_no { get; set; }

        /// <summary>
        /// power is a double, the only floating-point column of this record.
        /// </summary>
        [Column]
        public double power { get; set; }

        /// <summary>
        /// Stored in column predict_delivery_time; the value is text, not a number like
        /// delivery_time.
        /// </summary>
        [Column("predict_delivery_time", ColumnType.NVarChar, 191)]
        public string PredictDeliveryTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string source { get; set; }

        /// <summary>
        /// status, erp_status and delivery_type are plain ints; this class defines no meanings for
        /// their values.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int status { get; set; }
    }
}
