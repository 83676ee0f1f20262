/*
 * Declares one detail row of a material sale, mapped through Column attributes to the
 * oamaterialsaledetail table. Every column here is NVarChar 191 and every property is a string,
 * including those named for flags, quantities and times, so callers must parse them before
 * comparing or computing. Each property name matches its column name exactly.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Account
{

    [Table("oamaterialsaledetail", "mes_group")]
    public class OAMaterialSaleDetail : RecordBase
    {
        [Column("cfirstbillbid", ColumnType.NVarChar, 191)]
        public string cfirstbillbid { get; set; }

        [Column("cfirstbillhid", ColumnType.NVarChar, 191)]
        public string cfirstbillhid { get; set; }

        [Column("cfirsttranstype", ColumnType.NVarChar, 191)]
        public string cfirsttranstype { get; set; }

        [Column("cfirsttype", ColumnType.NVarChar, 191)]
        public string cfirsttype { get; set; }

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

        [Column("customerCode", ColumnType.NVarChar, 191)]
        public string customerCode { get; set; }

        [Column("discripTionOfGoods", ColumnType.NVarChar, 191)]
        public string discripTionOfGoods { get; set; }

        [Column("htlx", ColumnType.NVarChar, 191)]
        public string htlx { get; set; }

        /// <summary>
        /// Declared as text rather than a boolean, so its value is stored as given and any test
        /// against it is a string comparison.
        /// </summary>
        [Column("isGift", ColumnType.NVarChar, 191)]
        public string isGift { get; set; }

        [Column("materialCode", ColumnType.NVarChar, 191)]
        public string materialCode { get; set; }

        /// <summary>
        /// The time is held as a string, so ordering rows by this column sorts text; that matches
        /// time order only if every value uses one fixed-width format.
        /// </summary>
        [Column("materialSaleTime", ColumnType.NVarChar, 191)]
        public string materialSaleTime { get; set; }

        /// <summary>
        /// A string column despite its name, so arithmetic on it needs an explicit parse first.
        /// </summary>
        [Column("number", ColumnType.NVarChar, 191)]
        public string number { get; set; }

        [Column("onlyNumber", ColumnType.NVarChar, 191)]
        public string onlyNumber { get; set; }

        /// <summary>
        /// The column is named saleNo here, while the sale header declares its sale number under
        /// sale_no, so code that joins the two tables must use each table's own column name.
        /// </summary>
        [Column("saleNo", ColumnType.NVarChar, 191)]
        public string saleNo { get; set; }

        [Column("saleNoKey", ColumnType.NVarChar, 191)]
        public string saleNoKey { get; set; }

        [Column("vfirstbillcode", ColumnType.NVarChar, 191)]
        public string vfirstbillcode { get; set; }

        [Column("vfirstrowno", ColumnType.NVarChar, 191)]
        public string vfirstrowno { get; set; }

        [Column("vsourcebillcode", ColumnType.NVarChar, 191)]
        public string vsourcebillcode { get; set; }

        [Column("vsourcerowno", ColumnType.NVarChar, 191)]
        public string vsourcerowno { get; set; }

        [Column("xsddjmid", ColumnType.NVarChar, 191)]
        public string xsddjmid { get; set; }

        public static implicit operator bool(OAMaterialSaleDetail record) => record != null;
    }

}
