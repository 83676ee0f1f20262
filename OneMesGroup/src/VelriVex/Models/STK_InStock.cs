/*
 * Holds the purchase inbound form id and the pieces shared by inbound and return payloads: a
 * per-line tax rate, a line link back to a receiving source, and the finance header FInStockFin,
 * which the return model also uses.
 */
using System;

namespace One.MesGroup.VelriVex.Models
{
    /// <summary>
    /// 采购入库单
    /// </summary>
    public class CGInStock
    {
        public readonly string FormId = "STK_InStock";
    }

    /// <summary>
    /// 采购入库单-单据体-税务
    /// </summary>
    [Serializable]
    public class FTaxDetailSubEntityReq
    {
        public double FTaxRate { get; set; }
    }

    [Serializable]
    public class FInStockEntryLink
    {
        public string FInStockEntry_Link_FSBillId { get; set; }
        public string FInStockEntry_Link_FSId { get; set; }
        /// <summary>
        /// Rule id and table name are preset; the source bill and entry ids are strings that must
        /// be set for each link.
        /// </summary>
        public string FInStockEntry_Link_FRuleId { get; set; } = "PUR_ReceiveBill-STK_InStock";
        public string FInStockEntry_Link_FSTableName { get; set; } = "T_PUR_ReceiveEntry";

    }

    /// <summary>
    /// 采购入库单-单据头-财务
    /// </summary>
    [Serializable]
    public class FInStockFin
    {
        public ERPNumberBase FSettleOrgId { get; set; }
        public ERPNumberBase FSettleCurrId { get; set; }
        public bool FIsIncludedTax { get; set; } = true;
        public ERPNumberBase FLocalCurrId { get; set; }
        public ERPNumberBase FExchangeTypeId { get; set; }
        public string FPriceTimePoint { get; set; } = "1";
        /// <summary>
        /// Exchange rates default to 1 and tax-included to true, so unless set, amounts are taken
        /// at a rate of 1 and as including tax.
        /// </summary>
        public double FExchangeRate { get; set; } = 1;
        public double FHSExchangeRate { get; set; } = 1;
        public bool FISPRICEEXCLUDETAX { get; set; }
        public double FAllDisCount { get; set; }
    }

}
