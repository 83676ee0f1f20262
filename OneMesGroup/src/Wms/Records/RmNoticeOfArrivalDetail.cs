/*
 * Maps one rm_notice_of_arrival_detail row onto properties the Table and Column attributes tie to
 * columns. The row is a line of an arrival notice: material, suppliers, source bills, contract and
 * sale order, cell grades, units, and planned and received quantities. Unlike the other rm record
 * classes shown, it derives from WhRecord rather than RmRecord. Quantities are double; most other
 * values, times included, are text of up to 191 characters.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_notice_of_arrival_detail; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_notice_of_arrival_detail", "rm")]
    public class RmNoticeOfArrivalDetail : WhRecord
    {
        /// <summary>
        /// The supplier appears twice, as agency_supplier_* and as supplier_*, each with code, key
        /// and name columns. The two sets are independent, and nothing here keeps them in step.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string agency_supplier_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string agency_supplier_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string agency_supplier_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string castunitid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string cell_color { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string cell_eff { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string cell_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string cell_uop { get; set; }

        /// <summary>
        /// The cfirst* and csource* properties hold two separate sets of bill ids and types as
        /// text, and this class does not relate them.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string cfirstbillbid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string cfirstbillhid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string cfirsttranstype { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string cfirsttype { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string contract_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string csourcebillbid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string csourcebillhid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string csourcetranstype { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string csourcetype { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string cunitid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string current_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string document_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string document_no { get; set; }

        /// <summary>
        /// is_gift is an int column, not bool, and a new record holds 0.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int is_gift { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string material_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string onlyNumber { get; set; }

        /// <summary>
        /// planArrivalNumber and receiveArrivalNumber are doubles, whereas RMaterialBatch keeps
        /// planArrivalNumber as text, so moving a value between them needs a conversion. Nothing
        /// here keeps the received number at or below the planned one.
        /// </summary>
        [Column]
        public double planArrivalNumber { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string planArrivalTime { get; set; }

        [Column]
        public double receiveArrivalNumber { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string sale_order { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string supplier_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string supplier_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string supplier_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string vchangerate { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ywy { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ywy_department { get; set; }
    }
}
