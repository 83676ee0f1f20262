/*
 * Maps rows of biz_sale_require (mes_group) onto a record. It holds the material and form columns
 * (backplane, EVA, glass, jxbox and others), the contract references, the power settings and a
 * required quantity. BillNo is the only property whose name differs from its column, bill_no. An
 * implicit bool conversion tests for null.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup
{

    [Table("biz_sale_require", "mes_group")]
    public class SaleRequire : RecordBase
    {
        [Column("backplane", ColumnType.NVarChar, 191)]
        public string backplane { get; set; }

        [Column("bill_status", ColumnType.Long)]
        public int bill_status { get; set; }

        /// <summary>
        /// Raw SQL must use bill_no, not BillNo; the attribute is what binds the two.
        /// </summary>
        [Column("bill_no", ColumnType.NVarChar, 191)]
        public string BillNo { get; set; }

        [Column("border_form", ColumnType.NVarChar, 191)]
        public string border_form { get; set; }

        [Column("cell_appearance", ColumnType.NVarChar, 191)]
        public string cell_appearance { get; set; }

        [Column("certification_form", ColumnType.NVarChar, 191)]
        public string certification_form { get; set; }

        [Column("contract_key", ColumnType.NVarChar, 191)]
        public string contract_key { get; set; }

        [Column("contract_no", ColumnType.NVarChar, 191)]
        public string contract_no { get; set; }

        [Column("delivery_form", ColumnType.NVarChar, 191)]
        public string delivery_form { get; set; }

        [Column("EVA", ColumnType.NVarChar, 191)]
        public string EVA { get; set; }

        [Column("glass", ColumnType.NVarChar, 191)]
        public string glass { get; set; }

        [Column("grading_require", ColumnType.NVarChar, 191)]
        public string grading_require { get; set; }

        [Column("jxbox", ColumnType.NVarChar, 191)]
        public string jxbox { get; set; }

        [Column("label_form", ColumnType.NVarChar, 191)]
        public string label_form { get; set; }

        /// <summary>
        /// nominal_power and require_power are doubles, power_max and power_min are ints, and
        /// power_range is text. Comparing a power against the limits therefore mixes number types,
        /// and power_range needs parsing.
        /// </summary>
        [Column("nominal_power", ColumnType.NVarChar, 191)]
        public double nominal_power { get; set; }

        [Column("package_form", ColumnType.NVarChar, 191)]
        public string package_form { get; set; }

        [Column("power_max", ColumnType.Long)]
        public int power_max { get; set; }

        [Column("power_min", ColumnType.Long)]
        public int power_min { get; set; }

        [Column("power_range", ColumnType.NVarChar, 191)]
        public string power_range { get; set; }

        [Column("product_code", ColumnType.NVarChar, 191)]
        public string product_code { get; set; }

        [Column("require_power", ColumnType.NVarChar, 191)]
        public double require_power { get; set; }

        /// <summary>
        /// require_qty is a long, so it can exceed the int range used by bill_status and the power
        /// limits.
        /// </summary>
        [Column("require_qty", ColumnType.Long)]
        public long require_qty { get; set; }

        public static implicit operator bool(SaleRequire record) => record != null;
    }

}
