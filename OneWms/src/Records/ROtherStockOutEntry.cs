/*
 * Maps rm_other_stockout_entry rows, each holding batch, material, stock, supplier and unit
 * columns. It carries parent_key and in_entry_key as text. Quantities are doubles, while bill_type
 * and _created are text.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_other_stockout_entry; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_other_stockout_entry", "rm")]
    public class ROtherStockOutEntry : RmRecord
    {
        /// <summary>
        /// _created is text in this table, while ROStockOutRes and ROptionPageModel carry _created
        /// as a long, so copying between them needs a conversion.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string _created { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string batch_id { get; set; }

        [Column]
        public double cast_stockout_qty { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string batch_no { get; set; }

        /// <summary>
        /// bill_type is text here, though ROtherStockOut and ROtherStockOutLog hold it as an int.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string bill_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string business_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string business_type_desc { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string in_entry_key { get; set; }

        /// <summary>
        /// line_no is the only integer column. Sorting lines by it is numeric, so 10 comes after 9,
        /// which a text column would put before 9.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int line_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string material_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string material_type_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string parent_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string remark { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string specification { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_loc_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stockin_time { get; set; }

        [Column]
        public double stockout_qty { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string supplier { get; set; }

        /// <summary>
        /// supplier_code is stored as supplierCode, the camel-case name in the attribute. This is
        /// the reverse of the snake-case names other records set this way.
        /// </summary>
        [Column("supplierCode", ColumnType.NVarChar, 191)]
        public string supplier_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string unit { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string cunitid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string castunitid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string castunit { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string vchangerate { get; set; }
    }
}
