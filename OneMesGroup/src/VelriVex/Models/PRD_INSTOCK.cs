/*
 * Describes production inbound requests: a bill query request and a save request. SaveRequest
 * carries one Model whose FEntity array holds the lines. Each Entity refers back to its source
 * order line through FSrcEntryId, FMoId, FMoEntryId and a preset FEntity_Link, and can list serial
 * numbers in FSerialSubEntity. AuxPropId and StockLoc hold flex-field keys as number references,
 * and BillQueryResponse has no members.
 */
using System;
using System.Collections.Generic;

namespace One.MesGroup.VelriVex.Models
{
    public class PrdInStock
    {
        public readonly string FormId = "PRD_INSTOCK";
    }

    #region 查询
    [Serializable]
    public class BillQueryRequest
    {
        /// <summary>
        /// Defaults to the same value as PrdInStock.FormId, but it is a settable property, so the
        /// same request shape can name another form.
        /// </summary>
        public string FormId { get; set; } = "PRD_INSTOCK";
        public string FieldKeys { get; set; }
        public string FilterString { get; set; }
    }
    [Serializable]
    public class BillQueryResponse
    {
    }
    #endregion

    #region 请求结构
    [Serializable]
    public class SaveRequest
    {
        public bool IsEntryBatchFill { get; set; }
        public Model Model { get; set; }
        /// <summary>
        /// Delete entry, auto submit and audit, and auto adjust all default to true; only
        /// IsEntryBatchFill starts false.
        /// </summary>
        public bool IsDeleteEntry { get; set; } = true;
        public bool IsAutoSubmitAndAudit { get; set; } = true;
        public bool IsAutoAdjustField { get; set; } = true;
    }
    [Serializable]
    public class Model
    {
        public long FId { get; set; }
        public string FDate { get; set; }
        public ERPNumberBase FStockOrgId { get; set; }
        /// <summary>
        /// 生产入库
        /// </summary>
        public ERPNumberBase FBillType { get; set; } = new ERPNumberBase { FNumber = "SCRKD02_SYS" };
        /// <summary>
        /// Lines are an array left null unless assigned, unlike the List used by the other save
        /// models.
        /// </summary>
        public Entity[] FEntity { get; set; }
    }
    public class Entity
    {
        /// <summary>
        /// 生产订单明细行内码
        /// </summary>
        public string FSrcEntryId { get; set; }
        /// <summary>
        /// 产品类型
        /// </summary>
        public string FProductType { get; set; } = "1";
        /// <summary>
        /// FIsNew and FIsFinished start false; most other line fields with a fixed meaning carry
        /// preset defaults declared beside them.
        /// </summary>
        public bool FIsNew { get; set; }
        /// <summary>
        /// 物料编码
        /// </summary>
        public ERPNumberBase FMaterialId { get; set; }
        /// <summary>
        /// 入库类型
        /// </summary>
        public string FInStockType { get; set; } = "1";
        /// <summary>
        /// 实收数量
        /// </summary>
        public string FMustQty { get; set; }
        /// <summary>
        /// 实收基本数量
        /// </summary>
        public string FRealQty { get; set; }
        /// <summary>
        /// 货主类型
        /// </summary>
        public string FOwnerTypeId { get; set; } = "BD_OwnerOrg";
        /// <summary>
        /// 货主
        /// </summary>
        public ERPNumberBase FOwnerId0 { get; set; }
        public ERPNumberBase FStockId { get; set; }
        /// <summary>
        /// Typed as a free-form Apewer.Json value rather than StockLoc, so the caller builds the
        /// location keys itself.
        /// </summary>
        public Apewer.Json FStockLocId { get; set; }
        /// <summary>
        /// Stock status defaults to the same preset number used on the return and miscellaneous
        /// outbound lines.
        /// </summary>
        public ERPNumberBase FStockStatusId { get; set; } = new ERPNumberBase { FNumber = "KCZT01_SYS" };
        public ERPNumberBase FWorkShopId1 { get; set; }
        /// <summary>
        /// The source order number is a string while its ids are longs that stay 0 unless set, next
        /// to FSrcEntryId, which is a string.
        /// </summary>
        public string FMoBillNo { get; set; }
        public long FMoId { get; set; }
        public long FMoEntryId { get; set; }
        /// <summary>
        /// 是否倒冲
        /// </summary>
        public bool FISBACKFLUSH { get; set; } = true;
        /// <summary>
        /// 生产订单明细顺序号
        /// </summary>
        public long FMoEntrySeq { get; set; } = 1;
        /// <summary>
        /// 源单类型
        /// </summary>
        public string FSrcBillType { get; set; } = "PRD_MO";
        /// <summary>
        /// Both sequence fields default to 1, so a line that refers to any other source line must
        /// set them explicitly.
        /// </summary>
        public long FSrcEntrySeq { get; set; } = 1;
        /// <summary>
        /// 辅助属性
        /// </summary>
        public AuxPropId FAuxPropId { get; set; }
        public ERPNumberBase FKeeperId { get; set; }
        /// <summary>
        /// Keeper and owner types default to preset organisation type strings; FKeeperId and
        /// FOwnerId0 still have to be given numbers.
        /// </summary>
        public string FKeeperTypeId { get; set; } = "BD_KeeperOrg";
        public long FSrcInterId { get; set; }
        /// <summary>
        /// 生产订单编号
        /// </summary>
        public string FSrcBillNo { get; set; }
        public bool FIsFinished { get; set; }
        public long FMOMAINENTRYID { get; set; }
        /// <summary>
        /// 序列号
        /// </summary>
        public List<SerialSub> FSerialSubEntity { get; set; }
        /// <summary>
        /// 用于关联生成单据的上下游关系，目前系统内置的生产订单转入库的关联规则为：PRD_Mo2DIRECTSENDTOINSTOCK。
        /// </summary>
        public FEntityLink[] FEntity_Link { get; set; } = new FEntityLink[1]
        {
            new FEntityLink{FEntity_Link_FRuleId="PRD_Mo2DIRECTSENDTOINSTOCK",FEntity_Link_FSTableName="T_PRD_MOENTRY"}
        };
    }
    [Serializable]
    public class AuxPropId
    {
        /// <summary>
        /// Four flex-field slots, each a number reference; slots left unset stay null.
        /// </summary>
        public ERPNumberBase FAUXPROPID__FF100001 { get; set; }
        public ERPNumberBase FAUXPROPID__FF100002 { get; set; }
        public ERPNumberBase FAUXPROPID__FF100003 { get; set; }
        public ERPNumberBase FAUXPROPID__FF100004 { get; set; }
    }
    /// <summary>
    /// Six location flex-field slots, each referenced by number.
    /// </summary>
    [Serializable]
    public class StockLoc
    {
        /// <summary>
        /// 库区编码
        /// </summary>
        public ERPNumberBase FSTOCKLOCID__FF100001 { get; set; }
        /// <summary>
        /// 货架编码
        /// </summary>
        public ERPNumberBase FSTOCKLOCID__FF100004 { get; set; }
        /// <summary>
        /// 库位编码
        /// </summary>
        public ERPNumberBase FSTOCKLOCID__FF100006 { get; set; }
        /// <summary>
        /// 层编码
        /// </summary>
        public ERPNumberBase FSTOCKLOCID__FF100007 { get; set; }
        /// <summary>
        /// 位编码
        /// </summary>
        public ERPNumberBase FSTOCKLOCID__FF100008 { get; set; }
        /// <summary>
        /// 批次
        /// </summary>
        public ERPNumberBase FSTOCKLOCID__FF100009 { get; set; }
    }
    [Serializable]
    public class SerialSub
    {
        /// <summary>
        /// Both quantities default to 1, so a serial entry built without setting them counts as one
        /// unit.
        /// </summary>
        public double FQty { get; set; } = 1;
        public double FBaseSNQty { get; set; } = 1;
        public string FSerialNo { get; set; }
        public string F_RQHT_Pallet { get; set; }
    }
    #endregion
}
