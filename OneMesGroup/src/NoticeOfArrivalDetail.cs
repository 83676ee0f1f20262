/*
 * Maps one line of an arrival notice onto the noticeofarrivaldetail table in mes_group. Every
 * column is NVarChar(191), so values such as planArrivalNumber, vchangerate and planArrivalTime
 * are held as text and need parsing before any arithmetic. branch_id, document_no and isOEM repeat
 * the header columns of NoticeOfArrival with the same names and widths.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup
{

    [Table("noticeofarrivaldetail", "mes_group")]
    public class NoticeOfArrivalDetail : RecordBase
    {
        /// <summary>
        /// agency_supplier_code and supplier_code use the same column names as
        /// FormTransferSheetDetail.
        /// </summary>
        [Column("agency_supplier_code", ColumnType.NVarChar, 191)]
        public string agency_supplier_code { get; set; }

        [Column("branch_id", ColumnType.NVarChar, 191)]
        public string branch_id { get; set; }

        [Column("castunitid", ColumnType.NVarChar, 191)]
        public string castunitid { get; set; }

        /// <summary>
        /// The cfirst columns and the csource columns form two parallel sets with the same
        /// suffixes, billbid, billhid, transtype and type, all stored as plain text.
        /// </summary>
        [Column("cfirstbillbid", ColumnType.NVarChar, 191)]
        public string cfirstbillbid { get; set; }

        [Column("cfirstbillhid", ColumnType.NVarChar, 191)]
        public string cfirstbillhid { get; set; }

        [Column("cfirsttranstype", ColumnType.NVarChar, 191)]
        public string cfirsttranstype { get; set; }

        [Column("cfirsttype", ColumnType.NVarChar, 191)]
        public string cfirsttype { get; set; }

        [Column("contract_no", ColumnType.NVarChar, 191)]
        public string contract_no { get; set; }

        [Column("contract_party", ColumnType.NVarChar, 191)]
        public string contract_party { get; set; }

        [Column("contract_party_branch", ColumnType.NVarChar, 191)]
        public string contract_party_branch { get; set; }

        [Column("csourcebillbid", ColumnType.NVarChar, 191)]
        public string csourcebillbid { get; set; }

        [Column("csourcebillhid", ColumnType.NVarChar, 191)]
        public string csourcebillhid { get; set; }

        [Column("csourcetranstype", ColumnType.NVarChar, 191)]
        public string csourcetranstype { get; set; }

        [Column("csourcetype", ColumnType.NVarChar, 191)]
        public string csourcetype { get; set; }

        [Column("cunitid", ColumnType.NVarChar, 191)]
        public string cunitid { get; set; }

        [Column("document_key", ColumnType.NVarChar, 191)]
        public string document_key { get; set; }

        [Column("document_no", ColumnType.NVarChar, 191)]
        public string document_no { get; set; }

        [Column("isOEM", ColumnType.NVarChar, 191)]
        public string isOEM { get; set; }

        [Column("material_code", ColumnType.NVarChar, 191)]
        public string material_code { get; set; }

        [Column("onlyNumber", ColumnType.NVarChar, 191)]
        public string onlyNumber { get; set; }

        /// <summary>
        /// Held as text, so comparing raw values orders by characters: "10" sorts before "9", and
        /// the value must be parsed before comparing or summing.
        /// </summary>
        [Column("planArrivalNumber", ColumnType.NVarChar, 191)]
        public string planArrivalNumber { get; set; }

        /// <summary>
        /// Also text, so sorting by it follows character order, which matches time order only when
        /// every value uses the same fixed-width format.
        /// </summary>
        [Column("planArrivalTime", ColumnType.NVarChar, 191)]
        public string planArrivalTime { get; set; }

        [Column("profile", ColumnType.NVarChar, 191)]
        public string profile { get; set; }

        [Column("sale_order", ColumnType.NVarChar, 191)]
        public string sale_order { get; set; }

        [Column("supplier_code", ColumnType.NVarChar, 191)]
        public string supplier_code { get; set; }

        [Column("vchangerate", ColumnType.NVarChar, 191)]
        public string vchangerate { get; set; }

        [Column("ywy", ColumnType.NVarChar, 191)]
        public string ywy { get; set; }

        /// <summary>
        /// Lets a record be tested directly in a condition: true for any instance, false for null.
        /// </summary>
        public static implicit operator bool(NoticeOfArrivalDetail record) => record != null;
    }

}
