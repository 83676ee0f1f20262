/*
 * Maps each rm_material_sale_log_main row onto one object through the Table and Column attributes,
 * with "rm" as the table attribute's second argument. Every text column is declared NVarChar 191,
 * the two counts are doubles and NccResult is the only integer. Dates such as bill_date and
 * CreateTime are held as text, so sorting or comparing them works character by character, not by
 * time.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_material_sale_log_main; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_material_sale_log_main", "rm")]
    public class RMMaterialSaleLogMain : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string bill_date { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        [Column]
        public double cast_checknumber { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string castunit { get; set; }

        [Column]
        public double checknumber { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CreateTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string cunit { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string material_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccErrMsg { get; set; }

        [Column(ColumnType.Integer)]
        public int NccResult { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccReturnNO { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string onlyNumber { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operatorKey { get; set; }

        /// <summary>
        /// The attribute spells out operator_name because it differs from the property name
        /// operatorName; keep both strings in mind when renaming.
        /// </summary>
        [Column("operator_name", ColumnType.NVarChar, 191)]
        public string operatorName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Project { get; set; }

        /// <summary>
        /// saleNo is likewise stored under the name sale_no given in the attribute.
        /// </summary>
        [Column("sale_no", ColumnType.NVarChar, 191)]
        public string saleNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string vchangerate { get; set; }
    }
}
