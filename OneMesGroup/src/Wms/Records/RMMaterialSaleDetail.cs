/*
 * Maps a line row of rm_material_sale_detail: a material sold under a sale number. The row holds
 * cell grading values, customer and supplier names, a gift flag, and ordered and sent quantities.
 * It also holds matching sets of fields for the first bill and for the source bill.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_material_sale_detail; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_material_sale_detail", "rm")]
    public class RMMaterialSaleDetail : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string cell_color { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string cell_eff { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string cell_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string cell_uop { get; set; }

        /// <summary>
        /// Fields starting cfirst and csource come in matching sets of four, and those starting
        /// vfirst and vsource in sets of two, one set for each kind of bill.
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
        public string csourcebillbid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string csourcebillhid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string csourcetranstype { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string csourcetype { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string current_grade { get; set; }

        /// <summary>
        /// customerCode, discripTionOfGoods, materialCode, saleNo and saleNoKey name their
        /// snake_case columns explicitly; the other attributes name no column.
        /// </summary>
        [Column("customer_code", ColumnType.NVarChar, 191)]
        public string customerCode { get; set; }

        [Column("discrip_tionOf_goods", ColumnType.NVarChar, 191)]
        public string discripTionOfGoods { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string htlx { get; set; }

        /// <summary>
        /// isGift is stored as a long, not a bool.
        /// </summary>
        [Column(ColumnType.Long)]
        public long isGift { get; set; }

        [Column("material_code", ColumnType.NVarChar, 191)]
        public string materialCode { get; set; }

        /// <summary>
        /// number and sendNumber are the two double quantities; apart from isGift, every other
        /// column is text.
        /// </summary>
        [Column]
        public double number { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string onlyNumber { get; set; }

        [Column("sale_no", ColumnType.NVarChar, 191)]
        public string saleNo { get; set; }

        [Column("sale_no_key", ColumnType.NVarChar, 191)]
        public string saleNoKey { get; set; }

        [Column]
        public double sendNumber { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string vfirstbillcode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string vfirstrowno { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string vsourcebillcode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string vsourcerowno { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string xsddjmid { get; set; }

        /// <summary>
        /// Only supplier and agent supplier names are kept here, while RMMaterialSaleLog keeps
        /// their ids, names and codes.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string supplier_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string agent_supplier_name { get; set; }
    }
}
