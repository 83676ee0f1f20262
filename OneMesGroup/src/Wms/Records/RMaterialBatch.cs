/*
 * Maps one rm_material_batch row onto settable properties that the Table and Column attributes tie
 * to columns. The row describes a batch of a material: its source documents, suppliers, stock and
 * location, quantities and flags. Quantities are double, flags and status are int, and nearly
 * everything else, times included, is text of up to 191 characters. One lower-case alias, spec,
 * reads and writes Spec and has no column of its own. RmRecord adds the rm_profile column and a
 * bool conversion that is true for any non-null instance.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_material_batch; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_material_batch", "rm")]
    public class RMaterialBatch : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string AgentSupplierId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string AllocationNo { get; set; }

        [Column(ColumnType.Integer)]
        public int BatchType { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string BusinessType { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string castunitid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Color { get; set; }

        /// <summary>
        /// CreateTime, DateStr, ProductionTime, ReceiveTime, ValidTime and WarehousingTime are all
        /// text, and this class neither parses nor validates them.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string CreateTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string cunitid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Current1 { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string DateStr { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string document_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string DocumentStatus { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Eff { get; set; }

        /// <summary>
        /// FormerReceiveNum, ReceiveNum and StockNum are double, so quantities can be fractional.
        /// Because 0.1 + 0.2 gives 0.30000000000000004 as a double, an exact equality test on
        /// summed quantities can fail.
        /// </summary>
        [Column]
        public double FormerReceiveNum { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Grade { get; set; }

        /// <summary>
        /// IsValid and NeedCheck are int columns, not bool, so any int fits; a new record holds 0
        /// in both.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int IsValid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string LocationId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string LocationName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialDesc { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialTypeId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string nccStorageInCode { get; set; }

        [Column(ColumnType.Integer)]
        public int NeedCheck { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Noticedetailkey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Number { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OaKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OAonlynumber { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OaSaleOrder { get; set; }

        /// <summary>
        /// OrangeBatchNo and OriginalBatchNo are separate properties, each with its own Column
        /// attribute, so writing one leaves the other unchanged.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string OrangeBatchNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OriginalBatchNo { get; set; }

        /// <summary>
        /// planArrivalNumber is text here, while RmNoticeOfArrivalDetail has a field of the same
        /// name as double. Copying between them needs a conversion, for example 12.5 to "12.5" and
        /// back through a parse.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string planArrivalNumber { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Power { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ProductionTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Purchasing { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ReceiptDocNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Receipttype { get; set; }

        [Column]
        public double ReceiveNum { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ReceiveTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ReceiveUserId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Spec { get; set; }

        /// <summary>
        /// spec has no Column attribute and forwards to Spec, so code using either spelling reads
        /// and writes the same value, and only Spec is declared as a column.
        /// </summary>
        public string spec { get => Spec; set => Spec = value; }

        /// <summary>
        /// Status is a plain int with no enum attached in this class.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int Status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockName { get; set; }

        [Column]
        public double StockNum { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Supplier { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SupplierBatchNumber { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SupplierId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string TimeType { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Unit { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ValidTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string vchangerate { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string WarehousingTime { get; set; }

        /// <summary>
        /// WaterCode is the only nullable int here, so null means "no value". The other int columns
        /// cannot be null and start at 0.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int? WaterCode { get; set; }

        /// <summary>
        /// MES_Balance is held as text, so any arithmetic on it needs a parse first.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string MES_Balance { get; set; }
    }
}
