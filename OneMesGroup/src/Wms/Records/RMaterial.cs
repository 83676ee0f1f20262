/*
 * Maps one rm_material row onto settable properties that the Apewer.Source Table and Column
 * attributes tie to columns. The row holds a material's prices, stock limits, type, unit and
 * descriptive text. Prices are decimal, stock counts and status are int, and times and identifiers
 * are text of up to 191 characters. RmRecord adds the rm_profile column and an implicit bool
 * conversion that is true for any non-null instance.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_material; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_material", "rm")]
    public class RMaterial : RmRecord
    {
        /// <summary>
        /// BuyPrice, FormerCostPrice, FormerTotal, MinRetailPrice, RetailPrice and TradePrice are
        /// decimal with an untyped Column, so amounts keep exact decimal digits in memory; for
        /// example, 0.1 + 0.2 is exactly 0.3.
        /// </summary>
        [Column]
        public decimal BuyPrice { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string castunitid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Code { get; set; }

        /// <summary>
        /// CreateTime is text, not DateTime, and nothing in this class parses or checks its format.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string CreateTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string cunitid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Description { get; set; }

        [Column]
        public decimal FormerCostPrice { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string FormerRemark { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string FormerStock { get; set; }

        [Column(ColumnType.Integer)]
        public int FormerStockNum { get; set; }

        [Column]
        public decimal FormerTotal { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialTypeId { get; set; }

        /// <summary>
        /// MaterialTypeIdName is a property separate from MaterialTypeId, with its own Column
        /// attribute, so setting one leaves the other as it was.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string MaterialTypeIdName { get; set; }

        /// <summary>
        /// MaxStockNum and MinStockNum are plain ints that start at 0, and this class does not
        /// check that the minimum stays at or below the maximum.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int MaxStockNum { get; set; }

        [Column]
        public decimal MinRetailPrice { get; set; }

        [Column(ColumnType.Integer)]
        public int MinStockNum { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Picture { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Remark { get; set; }

        [Column]
        public decimal RetailPrice { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Specification { get; set; }

        [Column(ColumnType.Integer)]
        public int Status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string timeType { get; set; }

        [Column]
        public decimal TradePrice { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Unit { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string validTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string vchangerate { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string version { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CreateUserId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CreateUserName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Name { get; set; }

        /// <summary>
        /// Id is an int column declared on this record itself and holds 0 until it is set.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int Id { get; set; }
    }
}
