/*
 * Builds the save payload for an inbound document and reads back its result. CGInStockSaveRequest
 * wraps one CGInStockSaveModel. The model's header points to other records through ERPNumberBase
 * numbers, keeps finance data in FInStockFin and keeps its lines in a StockInEntry list. The
 * response nests status, Id and Number under Result.
 */
using System;
using System.Collections.Generic;

namespace One.MesGroup.VelriVex.Models
{
    [Serializable]
    public class CGInStockSaveRequest
    {
        /// <summary>
        /// Both flags default to true, so a request built without setting them asks for automatic
        /// submit, audit and field adjustment; IsEntryBatchFill stays false unless set.
        /// </summary>
        public bool IsAutoSubmitAndAudit { get; set; } = true;
        public bool IsAutoAdjustField { get; set; } = true;
        public bool IsEntryBatchFill { get; set; }
        public CGInStockSaveModel Model { get; set; }
    }

    [Serializable]
    public class CGInStockSaveModel
    {
        public long FID { get; set; }
        public string FDate { get; set; }
        public ERPNumberBase FStockOrgId { get; set; }

        public ERPNumberBase FStockDeptId { get; set; }
        public ERPNumberBase FStockerId { get; set; }
        public ERPNumberBase FDemandOrgId { get; set; }
        public ERPNumberBase FPurchaseOrgId { get; set; }
        public ERPNumberBase FPurchaseDeptId { get; set; }
        public ERPNumberBase FPurchaserId { get; set; }

        /// <summary>
        /// Bill type and split type are preset; an object initializer that sets them replaces these
        /// values, one that omits them keeps them.
        /// </summary>
        public ERPNumberBase FBillTypeID { get; set; } = new ERPNumberBase() { FNumber = "RKD01_SYS" };
        public string FSplitBillType { get; set; } = "A";

        public ERPNumberBase FSupplierId { get; set; }
        public ERPNumberBase FSupplyId { get; set; }
        public ERPNumberBase FSettleId { get; set; }
        public ERPNumberBase FChargeId { get; set; }

        public string FOwnerTypeIdHead { get; set; }
        public ERPNumberBase FOwnerIdHead { get; set; }
        /// <summary>
        /// A long here, while the return model types its FCDateOffsetValue as a double.
        /// </summary>
        public long FCDateOffsetValue { get; set; }

        public string F_RQHT_Text1 { get; set; }

        public FInStockFin FInStockFin { get; set; }
        public List<StockInEntry> FInStockEntry { get; set; }

    }

    /// <summary>
    /// 接口返回数据
    /// </summary>
    [Serializable]
    public class CGInStockSaveResponse
    {
        /// <summary>
        /// Status sits inside Result, not beside it as in the view responses, so callers read
        /// Result.ResponseStatus.IsSuccess and must check Result for null first.
        /// </summary>
        public CGInStockSaveResult Result { get; set; }
    }
    [Serializable]
    public class CGInStockSaveResult
    {
        public CGInStockSaveResponseStatus ResponseStatus { get; set; }
        public long Id { get; set; }

        public string Number { get; set; }
    }

    [Serializable]
    public class CGInStockSaveResponseStatus
    {
        public bool IsSuccess { get; set; }
    }
}
