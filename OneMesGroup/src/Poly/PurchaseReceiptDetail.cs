/*
 * Maps rows of purchasereceiptdetail (mes_group) onto a record with two double quantities,
 * nassistnum and nnum, and the text columns pk_org and vchangerate. An implicit bool conversion
 * serves as a null test.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Poly
{

    [Table("purchasereceiptdetail", "mes_group")]
    public class PurchaseReceiptDetail : RecordBase
    {
        [Column("nassistnum", ColumnType.NVarChar, 191)]
        public double nassistnum { get; set; }

        [Column("nnum", ColumnType.NVarChar, 191)]
        public double nnum { get; set; }

        [Column("pk_org", ColumnType.NVarChar, 191)]
        public string pk_org { get; set; }

        /// <summary>
        /// vchangerate is text here, as in the other detail records, so any arithmetic on it needs
        /// parsing first.
        /// </summary>
        [Column("vchangerate", ColumnType.NVarChar, 191)]
        public string vchangerate { get; set; }

        public static implicit operator bool(PurchaseReceiptDetail record) => record != null;
    }

}
