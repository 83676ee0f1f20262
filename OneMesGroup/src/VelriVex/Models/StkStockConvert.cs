/*
 * Request models for saving a stock conversion bill. StockConvertSaveRequest wraps a
 * StockConvertModel header with an array of StockConvertEntity rows, and its save flags start as
 * in the other save requests. The model presets only the bill type and owner type, leaving
 * FBizType and FConvertReason null.
 */
using System;

namespace One.MesGroup.VelriVex.Models {
    class StkStockConvert {
        public readonly string FormId = "STK_StockConvert";
    }

    [Serializable]
    public class StockConvertSaveRequest {
        public Boolean IsDeleteEntry { get; set; } = true;
        public Boolean IsAutoSubmitAndAudit { get; set; } = true;
        public Boolean IsAutoAdjustField { get; set; } = true;
        public Boolean IsEntryBatchFill { get; set; }
        public StockConvertModel Model { get; set; }
    }

    [Serializable]
    public class StockConvertModel {
        public ERPNumberBase FStockOrgId { get; set; }
        public string FDate { get; set; }
        public ERPNumberBase FOwnerIdHead { get; set; }
        public ERPNumberBase FBillTypeID { get; set; } = new ERPNumberBase { FNumber = "KCZTZH01_SYS" };
        public string FOwnerTypeIdHead { get; set; } = "BD_OwnerOrg";
        public string FBizType { get; set; }
        public string FConvertReason { get; set; }
        public StockConvertEntity[] FEntity { get; set; }
    }
}
