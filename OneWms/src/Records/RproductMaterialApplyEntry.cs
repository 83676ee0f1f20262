/*
 * Declares the table's columns through Column attributes. Quantities use mixed types:
 * already_number and stockqty are doubles, theory_number is an integer, and assist_number and
 * main_number are text, so arithmetic across them needs parsing or conversion first.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_product_material_apply_entry; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_product_material_apply_entry", "rm")]
    public class RproductMaterialApplyEntry : RmRecord
    {
        [Column]
        public double already_number { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string assist_number { get; set; }

        /// <summary>
        /// batchs and batchs2 carry no Column attribute, so they are not declared as columns. They
        /// are untyped object lists and stay null until assigned.
        /// </summary>
        public List<object> batchs { get; set; }

        public List<object> batchs2 { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string castunitid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string create_time { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string cunitid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string main_number { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string materialcode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string materialdesc { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string materialtype { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string parent_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string serial_requirement { get; set; }

        [Column]
        public double stockqty { get; set; }

        /// <summary>
        /// theory_number is an integer, so a fractional value taken from a double must be cast and
        /// loses its fraction: 2.7 becomes 2.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int theory_number { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string vchangerate { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string workorder { get; set; }
    }
}
