/*
 * Detail line model in oadeliveryorddetail of the mes_group store. Every column it declares is
 * text of up to 191 characters except Number, which is a long.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Account
{

    [Table("oadeliveryorddetail", "mes_group")]
    public class OADeliveryOrdDetail : RecordBase
    {
        [Column("BillNo", ColumnType.NVarChar, 191)]
        public string BillNo { get; set; }

        /// <summary>
        /// Property names keep their columns' spelling, including lower-case ones such as
        /// contract_party, so each member reads the same as its column.
        /// </summary>
        [Column("contract_party", ColumnType.NVarChar, 191)]
        public string contract_party { get; set; }

        [Column("contract_party_branch", ColumnType.NVarChar, 191)]
        public string contract_party_branch { get; set; }

        [Column("ContractNo", ColumnType.NVarChar, 191)]
        public string ContractNo { get; set; }

        [Column("CurrentGrade", ColumnType.NVarChar, 191)]
        public string CurrentGrade { get; set; }

        [Column("Customer", ColumnType.NVarChar, 191)]
        public string Customer { get; set; }

        [Column("CustomerCode", ColumnType.NVarChar, 191)]
        public string CustomerCode { get; set; }

        [Column("DeliveryNeed", ColumnType.NVarChar, 191)]
        public string DeliveryNeed { get; set; }

        [Column("DiscripTionOfGoods", ColumnType.NVarChar, 191)]
        public string DiscripTionOfGoods { get; set; }

        [Column("FinalGrade", ColumnType.NVarChar, 191)]
        public string FinalGrade { get; set; }

        [Column("htlx", ColumnType.NVarChar, 191)]
        public string htlx { get; set; }

        /// <summary>
        /// IsGift is held as text, not as a numeric flag, so callers compare string values.
        /// </summary>
        [Column("IsGift", ColumnType.NVarChar, 191)]
        public string IsGift { get; set; }

        [Column("kjddjmid", ColumnType.NVarChar, 191)]
        public string kjddjmid { get; set; }

        [Column("MaterialCode", ColumnType.NVarChar, 191)]
        public string MaterialCode { get; set; }

        [Column("mysy", ColumnType.NVarChar, 191)]
        public string mysy { get; set; }

        /// <summary>
        /// Number is the only numeric column this model declares.
        /// </summary>
        [Column("Number", ColumnType.Long)]
        public long Number { get; set; }

        [Column("OnlyNumber", ColumnType.NVarChar, 191)]
        public string OnlyNumber { get; set; }

        [Column("ord_no_key", ColumnType.NVarChar, 191)]
        public string OrdNoKey { get; set; }

        [Column("Power", ColumnType.NVarChar, 191)]
        public string Power { get; set; }

        /// <summary>
        /// PredictDeliveryTime is text here, while DeliveryTime on the order header is a long.
        /// </summary>
        [Column("PredictDeliveryTime", ColumnType.NVarChar, 191)]
        public string PredictDeliveryTime { get; set; }

        [Column("sfstjg", ColumnType.NVarChar, 191)]
        public string sfstjg { get; set; }

        [Column("skfs", ColumnType.NVarChar, 191)]
        public string skfs { get; set; }

        [Column("ywy", ColumnType.NVarChar, 191)]
        public string ywy { get; set; }

        [Column("zq", ColumnType.NVarChar, 191)]
        public string zq { get; set; }

        /// <summary>
        /// Lets a lookup result be tested with if (detail), which is false only for null.
        /// </summary>
        public static implicit operator bool(OADeliveryOrdDetail record) => record != null;
    }

}
