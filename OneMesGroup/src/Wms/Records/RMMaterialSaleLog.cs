/*
 * Maps a row of rm_material_sale_log: a checked quantity against a sale. It carries batch, bill
 * and sale numbers, two unit pairs, a change rate, NccSaleTime, and supplier and agent supplier
 * ids, names and codes.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_material_sale_log; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_material_sale_log", "rm")]
    public class RMMaterialSaleLog : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string BatchNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        /// <summary>
        /// cast_checknumber and checkNumber are the only numeric columns, both doubles; they sit
        /// beside the castunit/castunitid and cunit/cunitid pairs.
        /// </summary>
        [Column]
        public double cast_checknumber { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string castunit { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string castunitid { get; set; }

        [Column]
        public double checkNumber { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string cunit { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string cunitid { get; set; }

        /// <summary>
        /// Only mainKey names its column explicitly, as main_key; the other attributes name no
        /// column.
        /// </summary>
        [Column("main_key", ColumnType.NVarChar, 191)]
        public string mainKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccSaleTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string onlyNumber { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string saleNo { get; set; }

        /// <summary>
        /// vchangerate is text, so a rate must be parsed before use.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string vchangerate { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SupplierId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SupplierName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SupplierCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string AgentSupplierId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string AgentSupplierName { get; set; }

        /// <summary>
        /// agentSupplierCode starts in lower case while its sibling properties use PascalCase.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string agentSupplierCode { get; set; }
    }
}
