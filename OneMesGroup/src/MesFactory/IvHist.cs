/*
 * Extends the IV test record with pmax5 and product_code, mapped to iv_hist.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>IV 测试的历史：字段同 IV 测试，另有功率档（pmax5）和产品编码。</summary>
    [Serializable]
    [Table("iv_hist", "mes_factory")]
    public class IvHist : Iv
    {

        /// <summary>
        /// A double held in an NVarChar column.
        /// </summary>
        [Column("pmax5", ColumnType.NVarChar, 191)]
        public double pmax5 { get; set; }

        [Column("product_code", ColumnType.NVarChar, 191)]
        public string product_code { get; set; }

    }

}
