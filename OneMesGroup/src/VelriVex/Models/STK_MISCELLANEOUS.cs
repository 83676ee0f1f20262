/*
 * Defines save payloads for miscellaneous inbound and outbound documents, split across two blocks
 * of the same namespace. Each request wraps one model whose FEntity list holds the lines. Header
 * and lines preset bill type, stock direction, owner and keeper types, base currency, unit and
 * stock status, leaving the caller to fill organisations, dates, materials, quantities and
 * locations. OtherInStock and OtherOutStock carry the two form ids.
 */
using System;
using System.Collections.Generic;

namespace One.MesGroup.VelriVex.Models
{
    public class OtherInStock
    {
        public readonly string FormId = "STK_MISCELLANEOUS";
    }

    #region 入库请求类
    [Serializable]
    public class OtherInSaveRequest
    {
        public bool IsEntryBatchFill { get; set; }
        public OtherInModel Model { get; set; }


        /// <summary>
        /// Delete entry, auto submit and audit, and auto adjust default to true; batch fill stays
        /// false.
        /// </summary>
        public bool IsDeleteEntry { get; set; } = true;
        public bool IsAutoSubmitAndAudit { get; set; } = true;
        public bool IsAutoAdjustField { get; set; } = true;

    }
    [Serializable]
    public class OtherInModel
    {
        public ERPNumberBase FStockOrgId { get; set; }

        /// <summary>
        /// Bill type, stock direction, owner type and base currency are preset, so a caller sets
        /// only the organisation, date, parties and lines.
        /// </summary>
        public ERPNumberBase FBillTypeID { get; set; } = new ERPNumberBase() { FNumber = "QTRKD01_SYS" };
        public string FStockDirect { get; set; } = "GENERAL";
        public string FDate { get; set; }
        public ERPNumberBase FSUPPLIERID { get; set; }
        public ERPNumberBase FDEPTID { get; set; }
        public ERPNumberBase FSTOCKERID { get; set; }
        public string FOwnerTypeIdHead { get; set; } = "BD_OwnerOrg";
        public ERPNumberBase FOwnerIdHead { get; set; }
        public ERPNumberBase FBaseCurrId { get; set; } = new ERPNumberBase() { FNumber = "PRE001" };
        public List<OtherInEntity> FEntity { get; set; }
    }
    [Serializable]
    public class OtherInEntity
    {
        public ERPNumberBase FMATERIALID { get; set; }
        public AuxPropId FAuxPropId { get; set; }
        public ERPNumberBase FSTOCKID { get; set; }
        public Apewer.Json FStockLocId { get; set; }
        /// <summary>
        /// Unit defaults to a fixed number; a material measured in another unit has to override it.
        /// </summary>
        public ERPNumberBase FUnitID { get; set; } = new ERPNumberBase() { FNumber = "Pcs" };
        public double FQty { get; set; }
        public string FOWNERTYPEID { get; set; } = "BD_OwnerOrg";
        public ERPNumberBase FOWNERID { get; set; }
        /// <summary>
        /// Named FKEEPERTYPEIDP, not FKeeperTypeId as on the other line models, so any serializer
        /// that keys on property names emits a different key.
        /// </summary>
        public string FKEEPERTYPEIDP { get; set; } = "BD_KeeperOrg";
        public ERPNumberBase FKEEPERID { get; set; }
        /// <summary>
        /// The default stock status number differs from the one preset on the production, return
        /// and outbound lines.
        /// </summary>
        public ERPNumberBase FSTOCKSTATUSID { get; set; } = new ERPNumberBase { FNumber = "KCZT07_SYS" };

        /// <summary>
        /// Inbound date is kept as a string on each line, separately from the header FDate.
        /// </summary>
        public string FInstockDate { get; set; }
        public List<SalSerialSub> FSerialSubEntity { get; set; }
    }
    #endregion
}

namespace One.MesGroup.VelriVex.Models
{
    public class OtherOutStock
    {
        public readonly string FormId = "STK_MisDelivery";
    }
    #region 请求结构
    [Serializable]
    public class OtherOutSaveRequest
    {
        public bool IsEntryBatchFill { get; set; }
        public OtherOutModel Model { get; set; }


        /// <summary>
        /// Same flag defaults as the inbound request: delete entry, submit, audit and adjust on,
        /// batch fill off.
        /// </summary>
        public bool IsDeleteEntry { get; set; } = true;
        public bool IsAutoSubmitAndAudit { get; set; } = true;
        public bool IsAutoAdjustField { get; set; } = true;

    }
    [Serializable]
    public class OtherOutModel
    {
        public ERPNumberBase FStockOrgId { get; set; }
        public ERPNumberBase FPickOrgId { get; set; }
        /// <summary>
        /// 其他出库
        /// </summary>
        public ERPNumberBase FBillTypeID { get; set; } = new ERPNumberBase() { FNumber = "QTCKD06_SYS" };

        /// <summary>
        /// 出库日期
        /// </summary>
        public string FDate { get; set; }
        /// <summary>
        /// Department and picker have no defaults, and FBizType stays null unless set.
        /// </summary>
        public ERPNumberBase FDeptId { get; set; }
        /// <summary>
        /// 发料人
        /// </summary>
        public ERPNumberBase FPickerId { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public string FBizType { get; set; }
        public string FStockDirect { get; set; } = "GENERAL";
        public string FOwnerTypeIdHead { get; set; } = "BD_OwnerOrg";
        public ERPNumberBase FOwnerIdHead { get; set; }
        public ERPNumberBase FBaseCurrId { get; set; } = new ERPNumberBase { FNumber = "PRE001" };

        public List<OtherOutEntity> FEntity { get; set; }
    }
    [Serializable]
    public class OtherOutEntity
    {
        /// <summary>
        /// 物料内部编码
        /// </summary>
        public ERPNumberBase FMaterialId { get; set; }
        /// <summary>
        /// 辅助属性集
        /// </summary>
        public AuxPropId FAuxPropId { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public ERPNumberBase FUnitID { get; set; } = new ERPNumberBase { FNumber = "Pcs" };

        /// <summary>
        /// 数量
        /// </summary>
        public double FQty { get; set; }
        /// <summary>
        /// 库存状态
        /// </summary>
        public ERPNumberBase FStockStatusId { get; set; } = new ERPNumberBase { FNumber = "KCZT01_SYS" };
        public ERPNumberBase FStockId { get; set; }
        /// <summary>
        /// 库位
        /// </summary>
        public Apewer.Json FStockLocId { get; set; }
        /// <summary>
        /// FUnitID and FBaseUnitId default to the same number, so quantity and base quantity share
        /// a unit unless one is overridden.
        /// </summary>
        public ERPNumberBase FBaseUnitId { get; set; } = new ERPNumberBase { FNumber = "Pcs" };
        /// <summary>
        /// Source bill type and number have no defaults and stay null for a line with no source
        /// document.
        /// </summary>
        public string FSrcBillTypeId { get; set; }
        public string FSrcBillNo { get; set; }
        /// <summary>
        /// Unlike the inbound line, the owner type has no default here and stays null unless set,
        /// while the keeper type is preset.
        /// </summary>
        public string FOwnerTypeId { get; set; }
        public ERPNumberBase FOwnerId { get; set; }
        public string FKeeperTypeId { get; set; } = "BD_KeeperOrg";
        public ERPNumberBase FKeeperId { get; set; }

        public List<SalSerialSub> FSerialSubEntity { get; set; }
    }
    #endregion
}
