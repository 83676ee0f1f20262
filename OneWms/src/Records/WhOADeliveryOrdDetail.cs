/*
 * Maps wh_oa_delivery_ord_detail rows on RmRecord. It holds a contract number, a material code and
 * an order key with explicit column names, two integer quantities (deliver_num and Number), and
 * the text fields htlx, kjddjmid, OnlyNumber, skfs, ywy and zq under their own names.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_oa_delivery_ord_detail; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_oa_delivery_ord_detail", "wh")]
    public class WhOADeliveryOrdDetail : RmRecord
    {
        [Column("contract_no", ColumnType.NVarChar, 191)]
        public string ContractNo { get; set; }

        [Column(ColumnType.Integer)]
        public int deliver_num { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string htlx { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string kjddjmid { get; set; }

        [Column("material_code", ColumnType.NVarChar, 191)]
        public string MaterialCode { get; set; }

        /// <summary>
        /// Number's attribute gives neither a column name nor a type and uses the parameterless
        /// Column form, unlike deliver_num, which states Integer explicitly.
        /// </summary>
        [Column]
        public int Number { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OnlyNumber { get; set; }

        [Column("ord_no_key", ColumnType.NVarChar, 191)]
        public string OrdNoKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string skfs { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ywy { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string zq { get; set; }
    }
}
