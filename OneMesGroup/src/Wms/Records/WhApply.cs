/*
 * Maps one wh_apply row onto properties the Table and Column attributes tie to columns. The row
 * holds document, material and product, grades, stock and workshop, NCC outcome, confirmation and
 * a migrated flag. Some PascalCase properties carry explicit snake_case column names (DocumentNo
 * as document_no, SupplierKey as supplier_key, UserNick as user_nick), so renaming those
 * properties leaves their columns alone. The rest give no name in their attribute.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_apply; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_apply", "wh")]
    public class WhApply : WhRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string applyId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string applyType { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string AreaDesc { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string BenefitDept { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string BenefitPsn { get; set; }

        /// <summary>
        /// bill_date, like confirmStockInTime, is text, and nothing in this class parses it.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string bill_date { get; set; }

        [Column(ColumnType.Integer)]
        public int bill_type { get; set; }

        /// <summary>
        /// confirmStockInStamp (a long with only a column name in its attribute) and
        /// confirmStockInTime (text) are separate columns. Neither is derived from the other here,
        /// so each must be written on its own.
        /// </summary>
        [Column("confirm_stockin_stamp")]
        public long confirmStockInStamp { get; set; }

        [Column("confirm_stockin_time", ColumnType.NVarChar, 191)]
        public string confirmStockInTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string current_grade { get; set; }

        [Column("doc_detail_key", ColumnType.NVarChar, 191)]
        public string DocDetailKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string customerdesc { get; set; }

        [Column("document_no", ColumnType.NVarChar, 191)]
        public string DocumentNo { get; set; }

        [Column(ColumnType.Integer)]
        public int factory { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string final_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string materialType { get; set; }

        /// <summary>1 once MesSync.Client's migration has moved the apply (MesSync.Api's WhMigrate lists the others).</summary>
        [Column]
        public long migrated { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccCgeneralhid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string nccDepartment { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccErrMsg { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string nccOutType { get; set; }

        /// <summary>
        /// NccResult is an int and NccErrMsg is text; a new instance holds 0 and null until they
        /// are set.
        /// </summary>
        [Column]
        public int NccResult { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string nccStorageInCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OnlyNumber { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pallect_nbr { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string power_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string productType { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Project { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Remark { get; set; }

        /// <summary>
        /// status is a long column with no enum attached, unlike WhContainer.StatusEnum, so any
        /// long value is accepted.
        /// </summary>
        [Column(ColumnType.Long)]
        public long status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stockId { get; set; }

        [Column("supplier_key", ColumnType.NVarChar, 191)]
        public string SupplierKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string userName { get; set; }

        [Column("user_nick", ColumnType.NVarChar, 191)]
        public string UserNick { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string version { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string workshopId { get; set; }
    }
}
