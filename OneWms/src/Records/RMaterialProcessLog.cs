/*
 * Maps one rm_material_process_log row per object through Table and Column attributes. Each
 * property uses its own name unless its attribute spells out another. Text columns are NVarChar
 * 191. Num and NumAll are doubles and Status is an integer. Everything else is text, including the
 * times, BillDate and Quantity.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_material_process_log; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_material_process_log", "rm")]
    public class RMaterialProcessLog : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string Action { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string AllocationNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string BatchNum { get; set; }

        /// <summary>
        /// BillDate carries the snake-case name bill_date in its attribute, the same spelling the
        /// stock-in and stock-out tables use for their own bill_date.
        /// </summary>
        [Column("bill_date", ColumnType.NVarChar, 191)]
        public string BillDate { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string BusinessType { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CreateTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CreateUserId { get; set; }

        /// <summary>
        /// CustomerCode is stored as customer_code; as with BillDate and OperatorName, the
        /// attribute name differs from the property name.
        /// </summary>
        [Column("customer_code", ColumnType.NVarChar, 191)]
        public string CustomerCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string DocumentNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string FactoryFrom { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string FactoryTo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string LocationId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialDesc { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialTypeId { get; set; }

        /// <summary>
        /// Num and NumAll are doubles, so fractions are kept: 2.5 stays 2.5 rather than being cut
        /// to 2.
        /// </summary>
        [Column]
        public double Num { get; set; }

        [Column]
        public double NumAll { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Number { get; set; }

        [Column("operator_name", ColumnType.NVarChar, 191)]
        public string OperatorName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OriginalBatchNo { get; set; }

        /// <summary>
        /// Quantity is text, unlike Num and NumAll, so it must be parsed before it can be added to
        /// or compared with them.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string Quantity { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Reason { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Remark { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Spec { get; set; }

        /// <summary>
        /// Status is an integer here, while RMaterialType and RMaterialTypeAttribute keep their
        /// Status as text.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int Status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SupplierId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SupplierName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Unit { get; set; }
    }
}
