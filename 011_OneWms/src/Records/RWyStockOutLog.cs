using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_wy_stockout_log; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_wy_stockout_log", "rm")]
    public class RWyStockOutLog : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string action { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string approve_time { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string approver { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string area { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_date { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string consignment_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string counts { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string department_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string desti { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string desti_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string FillPanel { get; set; }

        [Column(ColumnType.Integer)]
        public bool FinalWord { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ID { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string invcl_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string line_area { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string location_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string location_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string material_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccCgeneralhid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccCorrespondingOrder { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccErrMsg { get; set; }

        [Column(ColumnType.Integer)]
        public int NccResult { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccReturnNO { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string nccWYStorageOutCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string order_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string order_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pick_user { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string receive_factory_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string receive_factory_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string remark { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string respond_doc { get; set; }

        [Column(ColumnType.Integer)]
        public bool Reversed { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string REWORK_FLAG { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string sale_order { get; set; }

        [Column(ColumnType.Integer)]
        public bool sapIsReverse { get; set; }

        [Column(ColumnType.Integer)]
        public int sapMatDocItem { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string sapReversOrder { get; set; }

        [Column(ColumnType.Integer)]
        public bool SapThisIsReverse { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string store_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string work_order { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string WORK_ORDER_NO { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string work_qty { get; set; }
    }
}
