/*
 * Declares a material sale header for the oamaterialsale table, holding branch, delivery time and
 * sale number, plus a detail list that has no Column attribute.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Account
{

    [Table("oamaterialsale", "mes_group")]
    public class OAMaterialSale : RecordBase
    {
        [Column("branchId", ColumnType.NVarChar, 191)]
        public string branchId { get; set; }

        [Column("deliveryTime", ColumnType.Long)]
        public long deliveryTime { get; set; }

        /// <summary>原料销售明细（随请求提交，另存于明细表）。</summary>
        public List<OAMaterialSaleDetail> materialDetail { get; set; }

        /// <summary>
        /// The column is sale_no, whereas OAMaterialSaleDetail stores its sale number under the
        /// column saleNo.
        /// </summary>
        [Column("sale_no", ColumnType.NVarChar, 191)]
        public string saleNo { get; set; }

        public static implicit operator bool(OAMaterialSale record) => record != null;
    }

}
