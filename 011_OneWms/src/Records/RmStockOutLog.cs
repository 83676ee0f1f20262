using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_stockout_logs; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_stockout_logs", "rm")]
    public class RmStockOutLog : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string NccCgeneralhid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccCgeneralbid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccReturnNO { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string action { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string activity_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string activity_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string activity_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_date { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string business_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string business_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string business_type_desc { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pick_dept { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pick_dept_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pick_dept_nick { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pick_user { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pick_user_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pick_user_nick { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string remark { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string sys_name { get; set; }
    }
}
