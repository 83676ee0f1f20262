/*
 * Maps one rm_outsource_materials row onto properties the Table and Column attributes tie to
 * columns: outsourcing order and purchase-order references, product code, units, change rate and
 * status. Beside the columns it can carry a list of ROutsourceMaterialsDetail objects, which has
 * no Column attribute. RmRecord adds rm_profile and a bool conversion that is true for any
 * non-null instance.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_outsource_materials; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_outsource_materials", "rm")]
    public class ROutsourceMaterial : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string astunit_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string change_rate { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string create_username { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string number { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string outsourc_in_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string outsource_line_in_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string outsource_material_in_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string outsource_ord { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string outsource_ord_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string outsource_ord_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string outsource_po_ord { get; set; }

        /// <summary>
        /// outsource_po_ord_id is the only long column here, while outsource_ord_id stays text, so
        /// comparing or copying between the two kinds of id needs a conversion.
        /// </summary>
        [Column(ColumnType.Long)]
        public long outsource_po_ord_id { get; set; }

        /// <summary>
        /// OutsourcedMaterialsDetail is null on a new instance and is not declared as a column, so
        /// code that needs the details must fill it itself.
        /// </summary>
        public List<ROutsourceMaterialsDetail> OutsourcedMaterialsDetail { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string product_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string remark { get; set; }

        [Column(ColumnType.Integer)]
        public int status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string unit_id { get; set; }
    }
}
