/*
 * Maps rows of biz_sale_order (mes_group) onto a record. It holds customer and contract-party
 * fields, the product and delivery factories with their _oa variants, product and power settings,
 * and three counts. It also holds the creater, delete and publisher id/name pairs, two long
 * stamps, and status and message fields. Each property uses the column of its own name.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup
{

    [Table("biz_sale_order", "mes_group")]
    public class SaleOrder : RecordBase
    {
        [Column("contract_party", ColumnType.NVarChar, 191)]
        public string contract_party { get; set; }

        [Column("contract_party_branch", ColumnType.NVarChar, 191)]
        public string contract_party_branch { get; set; }

        /// <summary>
        /// create_stamp and, further down, dist_stamp are plain longs, so they are compared and
        /// sorted as integers rather than as DateTime values.
        /// </summary>
        [Column("create_stamp", ColumnType.Long)]
        public long create_stamp { get; set; }

        [Column("creater_id", ColumnType.NVarChar, 191)]
        public string creater_id { get; set; }

        [Column("creater_name", ColumnType.NVarChar, 191)]
        public string creater_name { get; set; }

        [Column("delete_id", ColumnType.NVarChar, 191)]
        public string delete_id { get; set; }

        [Column("delete_name", ColumnType.NVarChar, 191)]
        public string delete_name { get; set; }

        [Column("customer", ColumnType.NVarChar, 191)]
        public string customer { get; set; }

        [Column("customer_code", ColumnType.NVarChar, 191)]
        public string customer_code { get; set; }

        /// <summary>
        /// data_status and status are ints over Long columns, while product_num, sale_num and
        /// workorder_num are longs. Only the latter three can hold values past 2,147,483,647.
        /// </summary>
        [Column("data_status", ColumnType.Long)]
        public int data_status { get; set; }

        [Column("delivery_factory", ColumnType.NVarChar, 191)]
        public string delivery_factory { get; set; }

        [Column("delivery_factory_oa", ColumnType.NVarChar, 191)]
        public string delivery_factory_oa { get; set; }

        [Column("First", ColumnType.NVarChar, 191)]
        public string First { get; set; }

        [Column("grading_require", ColumnType.NVarChar, 191)]
        public string grading_require { get; set; }

        /// <summary>
        /// nominal_power is a double, while power_range next to it is free text, so range checks
        /// need parsing.
        /// </summary>
        [Column("nominal_power", ColumnType.NVarChar, 191)]
        public double nominal_power { get; set; }

        [Column("power_range", ColumnType.NVarChar, 191)]
        public string power_range { get; set; }

        [Column("product_code", ColumnType.NVarChar, 191)]
        public string product_code { get; set; }

        /// <summary>
        /// product_endtime is held as text, so time comparisons on it are string comparisons.
        /// </summary>
        [Column("product_endtime", ColumnType.NVarChar, 191)]
        public string product_endtime { get; set; }

        [Column("product_factory", ColumnType.NVarChar, 191)]
        public string product_factory { get; set; }

        [Column("product_factory_oa", ColumnType.NVarChar, 191)]
        public string product_factory_oa { get; set; }

        [Column("product_num", ColumnType.Long)]
        public long product_num { get; set; }

        [Column("remarks", ColumnType.NVarChar, 191)]
        public string remarks { get; set; }

        [Column("sale_nbr", ColumnType.NVarChar, 191)]
        public string sale_nbr { get; set; }

        [Column("sale_num", ColumnType.Long)]
        public long sale_num { get; set; }

        [Column("sales_slip_key", ColumnType.NVarChar, 191)]
        public string sales_slip_key { get; set; }

        [Column("status", ColumnType.Long)]
        public int status { get; set; }

        [Column("workorder_num", ColumnType.Long)]
        public long workorder_num { get; set; }

        [Column("publisher_name", ColumnType.NVarChar, 191)]
        public string publisher_name { get; set; }

        [Column("dist_stamp", ColumnType.Long)]
        public long dist_stamp { get; set; }

        [Column("msg", ColumnType.NVarChar, 191)]
        public string msg { get; set; }

        [Column("publisher_id", ColumnType.NVarChar, 191)]
        public string publisher_id { get; set; }

        /// <summary>
        /// Null converts to false and any instance to true, so `if (order)` works directly on a
        /// lookup result.
        /// </summary>
        public static implicit operator bool(SaleOrder record) => record != null;
    }

}
