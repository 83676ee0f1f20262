/*
 * Defines the purchase return save request together with the response and base types that the
 * other models share. CGReturnSaveRequest wraps one CGReturnStockSaveModel, whose FPURMRBENTRY
 * lines each carry a preset link back to a source application line, plus tax details and serial
 * numbers. CGReturnBatchSaveModel is a smaller shape holding a single ReturnEntry. Results come
 * back as CompleteResponse, whose ResponseBody lists errors, success messages and EntitysDetail
 * records. ERPNumberBase is the number wrapper behind the reference fields.
 */
using System;
using System.Collections.Generic;

namespace One.MesGroup.VelriVex.Models
{
    /// <summary>
    /// 采购退货单
    /// </summary>
    public class CGReturn
    {
        public readonly string FormId = "PUR_MRB";
    }
    #region 退货请求
    [Serializable]
    public class CGReturnSaveRequest
    {
        /// <summary>
        /// Same flag defaults as the inbound save request: submit, audit and adjust on, batch fill
        /// off.
        /// </summary>
        public bool IsAutoSubmitAndAudit { get; set; } = true;
        public bool IsAutoAdjustField { get; set; } = true;
        public bool IsEntryBatchFill { get; set; }
        public CGReturnStockSaveModel Model { get; set; }
    }
    /// <summary>
    /// 此为PUR_MRB单据
    /// </summary>
    [Serializable]
    public class CGReturnStockSaveModel
    {
        /// <summary>
        /// 退货日期
        /// </summary>
        public string FBillDate { get; set; }
        public string FMRTYPE { get; set; }
        public string FMRMODE { get; set; }
        /// <summary>
        /// Business type, bill type, owner type and acceptance type start with preset strings;
        /// FIsConvert is set to false explicitly, which matches the bool default.
        /// </summary>
        public string FBusinessType { get; set; } = "CG";
        public ERPNumberBase FBillTypeID { get; set; } = new ERPNumberBase() { FNumber = "TLD01_SYS" };
        public ERPNumberBase FStockOrgId { get; set; }
        public bool FIsConvert { get; set; } = false;
        /// <summary>
        /// 需求组织
        /// </summary>
        public ERPNumberBase FRequireOrgId { get; set; }
        /// <summary>
        /// 采购组织
        /// </summary>
        public ERPNumberBase FPurchaseOrgId { get; set; }
        /// <summary>
        /// 供应商
        /// </summary>
        public ERPNumberBase FSupplierID { get; set; }
        /// <summary>
        /// 收货人
        /// </summary>
        public ERPNumberBase FACCEPTORID { get; set; }
        public ERPNumberBase FSettleId { get; set; }
        public ERPNumberBase FCHARGEID { get; set; }
        public string FOwnerTypeIdHead { get; set; } = "BD_OwnerOrg";
        public ERPNumberBase FOwnerIdHead { get; set; }
        public string FACCTYPE { get; set; } = "Q";
        /// <summary>
        /// A double here, whereas the inbound model uses a long for the same field name.
        /// </summary>
        public double FCDateOffsetValue { get; set; }

        /// <summary>
        /// Reuses the inbound finance header type, so its defaults (tax included, exchange rates of
        /// 1) apply to returns as well.
        /// </summary>
        public FInStockFin FPURMRBFIN { get; set; }
        public List<PurMrbEntry> FPURMRBENTRY { get; set; }
    }
    [Serializable]
    public class PurMrbEntry
    {
        /// <summary>
        /// 行类型
        /// </summary>
        public string FRowType { get; set; }
        public ERPNumberBase FMATERIALID { get; set; }
        /// <summary>
        /// 物料描述
        /// </summary>
        public string FMaterialDesc { get; set; }
        /// <summary>
        /// 计价单位ID
        /// </summary>
        public ERPNumberBase FUnitID { get; set; }
        /// <summary>
        /// 实退数量
        /// </summary>
        public double FRMREALQTY { get; set; }
        /// <summary>
        /// 补退数量
        /// </summary>
        public double FREPLENISHQTY { get; set; }

        /// <summary>
        /// 折价数量
        /// </summary>
        public double FKEAPAMTQTY { get; set; }
        public string FOWNERTYPEID { get; set; } = "BD_OwnerOrg";
        /// <summary>
        /// 采购单位，KG
        /// </summary>
        public ERPNumberBase FPRICEUNITID { get; set; }
        public ERPNumberBase FSTOCKID { get; set; }
        public Apewer.Json FStockLocId { get; set; }
        /// <summary>
        /// Stock status defaults to a preset number; the quantity and price fields around it are
        /// doubles that stay 0 unless set.
        /// </summary>
        public ERPNumberBase FStockStatusId { get; set; } = new ERPNumberBase() { FNumber = "KCZT01_SYS" };
        public double FPrice { get; set; }
        public bool FIsReceiveUpdateStock { get; set; }
        /// <summary>
        ///关联价格数量
        /// </summary>
        public double FInvoicedJoinQty { get; set; }
        public bool FGiveAway { get; set; }
        /// <summary>
        ///计价基本数量
        /// </summary>
        public double FPriceBaseQty { get; set; }
        /// <summary>
        ///携带单位，KG
        /// </summary>
        public ERPNumberBase FCarryUnitId { get; set; }
        /// <summary>
        ///携带数量，3.830   物料有最小包装，退货要输完整包装
        /// </summary>
        public double FCarryQty { get; set; }
        /// <summary>
        ///携带基本数量，3.830
        /// </summary>
        public double FCarryBaseQty { get; set; }
        /// <summary>
        ///采购订单内码
        /// </summary>
        public long FPOORDERENTRYID { get; set; }
        /// <summary>
        ///完成验货
        /// </summary>
        public bool FBILLINGCLOSE { get; set; }
        /// <summary>
        ///辅助属性
        /// </summary>
        public AuxPropId FAuxPropId { get; set; }
        /// <summary>
        ///应退基本数量，3.830
        /// </summary>
        public double FRMMUSTQTY { get; set; }
        /// <summary>
        ///应退辅助数量，3
        /// </summary>
        public double FAUXUNITQTY { get; set; }
        public ERPNumberBase FOWNERID { get; set; }
        /// <summary>
        /// Tax and discount rates are plain doubles sent as set, with 0 when the caller leaves them
        /// unset.
        /// </summary>
        public double FENTRYTAXRATE { get; set; }
        public double FDISCOUNTRATE { get; set; }
        /// <summary>
        ///含税折价单价，45.61040
        /// </summary>
        public double FTAXPRICE { get; set; }
        /// <summary>
        ///折价率
        /// </summary>
        public double FPriceDiscount { get; set; }
        /// <summary>
        /// FReturnStockEntryId and FIsStock default to 0 and false.
        /// </summary>
        public long FReturnStockEntryId { get; set; }
        public bool FIsStock { get; set; }

        /// <summary>
        /// 申请单编号
        /// </summary>
        public string FSRCBillNo { get; set; }
        /// <summary>
        /// The source sequence and entry id are longs; the source bill type default matches the
        /// rule and table preset on FPurmrbEntryLink.
        /// </summary>
        public long FSUBREQBILLSEQ { get; set; }
        public long FSUBREQENTRYID { get; set; }
        public string FSRCBillTypeId { get; set; } = "PUR_MRAPP";

        /// <summary>
        /// Each new line gets its own one-element link array with rule and table preset; the link's
        /// bill and entry ids stay null until the caller fills them.
        /// </summary>
        public FPurmrbEntryLink[] FPURMRBENTRY_Link { get; set; } = new FPurmrbEntryLink[] { new FPurmrbEntryLink() };
        public List<FTaxDetailSubEntityReq> FTaxDetailSubEntity { get; set; }

        /// <summary>
        /// 序列号
        /// </summary>
        public List<SalSerialSub> FSerialSubEntity { get; set; }
    }
    [Serializable]
    public class FPurmrbEntryLink
    {
        /// <summary>
        /// Source bill and entry ids are strings here, while the line's own source ids are longs,
        /// so callers convert the values when they fill both.
        /// </summary>
        public string FPURMRBENTRY_Link_FSBillId { get; set; }
        public string FPURMRBENTRY_Link_FSId { get; set; }
        public string FPURMRBENTRY_Link_FRuleId { get; set; } = "PUR_MRAPP-PUR_MRB";
        public string FPURMRBENTRY_Link_FSTableName { get; set; } = "T_PUR_MRAPPENTRY";
    }

    [Serializable]
    public class CGReturnBatchSaveModel
    {
        /// <summary>
        /// Carries no submit, audit or batch-fill flags, unlike CGReturnSaveRequest; only the model
        /// is sent.
        /// </summary>
        public CGReturnBatchModel Model { get; set; }

    }
    [Serializable]
    public class CGReturnBatchModel
    {
        public long FID { get; set; }
        public ERPNumberBase FBillTypeID { get; set; }
        public string FDate { get; set; }
        public string FMRTYPE { get; set; }
        public string FMRMODE { get; set; }
        /// <summary>
        /// 需求组织ID
        /// </summary>
        public ERPNumberBase FRequireOrgId { get; set; }
        public ERPNumberBase FStockOrgId { get; set; }
        /// <summary>
        /// 采购组织ID
        /// </summary>
        public ERPNumberBase FPurchaseOrgId { get; set; }
        /// <summary>
        /// 供应商ID
        /// </summary>
        public ERPNumberBase FSupplierId { get; set; }
        public string FOwnerTypeIdHead { get; set; }
        public ERPNumberBase FOwnerIdHead { get; set; }

        /// <summary>
        /// A single ReturnEntry object rather than a list, so this shape holds exactly one line.
        /// </summary>
        public ReturnEntry FPURMRBENTRY { get; set; }
    }
    [Serializable]
    public class ReturnEntry
    {
        public ERPNumberBase FMaterialId { get; set; }
        public ERPNumberBase FUnitID { get; set; }
        public ERPNumberBase FPriceUnitID { get; set; }
        public ERPNumberBase FCarryUnitId { get; set; }
        public string FOWNERTYPEID { get; set; }
        public ERPNumberBase FRemainInStockUnitId { get; set; }
        public ERPNumberBase FOWNERID { get; set; }
    }
    #endregion
    #region Response类
    [Serializable]
    public class CompleteResponse
    {
        public ResponseBody ConvertResponseStatus { get; set; }
        public ResponseBody ResponseStatus { get; set; }


        /// <summary>
        /// ResponseStatus must be set before IsError is read, because it is dereferenced directly;
        /// ConvertResponseStatus plays no part in the result.
        /// </summary>
        public bool IsError => !this.ResponseStatus.IsSuccess;
    }
    [Serializable]
    public class ResponseBody
    {
        public string ErrorCode { get; set; }
        /// <summary>
        /// Errors and SuccessMessages share MessageDetail, where DIndex gives the position of the
        /// entity the message refers to.
        /// </summary>
        public List<MessageDetail> Errors { get; set; }

        public bool IsSuccess { get; set; }
        public int MsgCode { get; set; }
        public List<EntitysDetail> SuccessEntitys { get; set; }
        public List<MessageDetail> SuccessMessages { get; set; }
    }
    [Serializable]
    public class MessageDetail
    {
        public int DIndex { get; set; }
        public string FieldName { get; set; }
        public string Message { get; set; }
    }

    [Serializable]
    public class EntitysDetail
    {
        public int DIndex { get; set; }
        /// <summary>
        /// Id is a string here, while NumberBase.Id is a long.
        /// </summary>
        public string Id { get; set; }
        public string Number { get; set; }
        /// <summary>
        /// 表体分录
        /// </summary>
        public EntryId EntryIds { get; set; }
    }
    /// <summary>
    /// Each inner list is one row of string columns; every value, ids included, arrives as a string
    /// and is parsed by the caller.
    /// </summary>
    [Serializable]
    public class DocSelectResponse
    {
        /// <summary>
        /// 根据需要顺次返回。0:状态;1:主键id;2:编码;3:名称.……
        /// </summary>
        public List<List<string>> Data { get; set; }
    }
    [Serializable]
    public class ERPCommonEntity
    {
        public string Id { get; set; }
        public string Number { get; set; }
        /// <summary>
        /// Mirrors EntitysDetail but types DIndex as a long rather than an int.
        /// </summary>
        public long DIndex { get; set; }
        public EntryId EntryIds { get; set; }

    }
    [Serializable]
    public class EntryId
    {
        /// <summary>
        /// Entry ids are returned as strings in one array per entity.
        /// </summary>
        public string[] Fentity { get; set; }
    }
    [Serializable]
    public class ResponseStatus
    {
        /// <summary>
        /// Minimal status used by the view responses; it holds only the success flag.
        /// </summary>
        public bool IsSuccess { get; set; }
    }
    #endregion

    #region  基本参数
    [Serializable]
    public class SingleViewRequest
    {
        /// <summary>
        /// Both keys are strings; the caller decides which of the two it fills.
        /// </summary>
        public string Number { get; set; }
        public string Id { get; set; }
    }
    [Serializable]
    public class BatchViewRequest
    {
        /// <summary>
        /// Numbers is an array while Ids is a single string.
        /// </summary>
        public string[] Numbers { get; set; }
        public string Ids { get; set; }

    }

    [Serializable]
    public class ERPNumberBase
    {
        /// <summary>
        /// Wraps a single number, so every reference field is an object with one FNumber member
        /// rather than a bare string.
        /// </summary>
        public string FNumber { get; set; }
    }
    #endregion

}
