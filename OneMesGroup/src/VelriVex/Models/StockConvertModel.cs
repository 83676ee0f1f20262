using System;
using System.Collections.Generic;
using Apewer;

namespace One.MesGroup.VelriVex.Models
{
    /// <summary>
    /// 库存其他操作
    /// </summary>
    public class TransferOrd
    {
        /// <summary>
        /// Readonly instance field, not a constant, so reading it needs an instance; the value
        /// names the ERP form that save and audit calls target.
        /// </summary>
        public readonly string FormId = "STK_TransferDirect";
    }


    /// <summary>
    /// 调拨单请求
    /// </summary>
    [Serializable]
    public class TransferSaveRequest
    {
        public TransferModel Model { get; set; }

        /// <summary>
        /// True asks the ERP to replace the document's entry rows with those sent instead of
        /// merging them in.
        /// </summary>
        public bool IsDeleteEntry { get; set; } = true;

        /// <summary>
        /// 保存时可直接自动审核
        /// </summary>
        public bool IsAutoSubmitAndAudit { get; set; } = true;

        /// <summary>
        /// 自动调整业务规则
        /// </summary>
        public bool IsAutoAdjustField { get; set; } = true;

        /// <summary>
        /// 目标单据明细是否批量填充
        /// </summary>
        public bool IsEntryBatchFill { get; set; }
    }

    /// <summary>
    /// 调拨单模型
    /// </summary>
    [Serializable]
    public class TransferModel
    {
        /// <summary>
        /// 单据编号
        /// </summary>
        public string FBillNo { get; set; }

        /// <summary>
        /// 单据类型
        /// </summary>
        public CommonNumberUp FBillTypeID { get; set; } = new CommonNumberUp() { FNUMBER = "ZJDB01_SYS" };

        /// <summary>
        /// 业务类型
        /// </summary>
        public string FBizType { get; set; } = "NORMAL";

        /// <summary>
        /// 调拨方向
        /// </summary>
        public string FTransferDirect { get; set; } = "GENERAL";

        /// <summary>
        /// 调拨业务类型
        /// </summary>
        public string FTransferBizType { get; set; } = "InnerOrgTransfer";

        /// <summary>
        /// 收益归属组织
        /// </summary>
        public ERPNumberBase FSettleOrgId { get; set; }

        /// <summary>
        /// 销售组织
        /// </summary>
        public ERPNumberBase FSaleOrgId { get; set; }

        /// <summary>
        /// 调出库存组织
        /// </summary>
        public ERPNumberBase FStockOutOrgId { get; set; }
                
        /// <summary>
        /// 调出货主类型
        /// </summary>
        public string FOwnerTypeOutIdHead { get; set; } = "BD_OwnerOrg";

        /// <summary>
        /// 调出货主ID
        /// </summary>
        public ERPNumberBase FOwnerOutIdHead { get; set; }

        /// <summary>
        /// 调入库存组织
        /// </summary>
        public ERPNumberBase FStockOrgId { get; set; }


        /// <summary>
        /// 调入货主类型
        /// </summary>
        public string FOwnerTypeIdHead { get; set; } = "BD_OwnerOrg";


        /// <summary>
        /// 调入货主ID
        /// </summary>
        public ERPNumberBase FOwnerIdHead { get; set; }

        /// <summary>
        /// 出库日期
        /// </summary>
        public string FDate { get; set; }

        /// <summary>
        /// 单据分录
        /// </summary>
        public List<TransferOrdEntry> FBillEntry { get; set; }
    }

    /// <summary>
    /// 调拨单保存模型
    /// </summary>
    [Serializable]
    public class TransferOrdSaveModel
    {
        /// <summary>
        /// Same request envelope as TransferSaveRequest, but carrying the batch model, which adds a
        /// note and leaves the header types without defaults.
        /// </summary>
        public TransferOrdBatchModel Model { get; set; }

        /// <summary>
        /// True replaces the existing entry rows on save rather than merging them.
        /// </summary>
        public bool IsDeleteEntry { get; set; } = true;

        public bool IsAutoAdjustField { get; set; } = true;

        /// <summary>
        /// True submits and audits in the same save call, so the caller does not need a separate
        /// Audit.
        /// </summary>
        public bool IsAutoSubmitAndAudit { get; set; } = true;

    }

    /// <summary>
    /// 调拨单模型
    /// </summary>
    [Serializable]
    public class TransferOrdBatchModel
    {
        /// <summary>
        /// 单据编号
        /// </summary>
        public string FBillNo { get; set; }

        /// <summary>
        /// 单据类型
        /// </summary>
        public CommonNumberUp FBillTypeID { get; set; }

        /// <summary>
        /// 调拨类型
        /// </summary>
        public string FTransferBizType { get; set; }

        /// <summary>
        /// 收益归属组织
        /// </summary>
        public CommonNumber FSettleOrgId { get; set; }

        /// <summary>
        /// 调出库存组织
        /// </summary>
        public CommonNumber FStockOutOrgId { get; set; }

        /// <summary>
        /// 调出货主类型
        /// </summary>
        public string FOwnerTypeOutIdHead { get; set; }

        /// <summary>
        /// 调出货主ID
        /// </summary>
        public CommonNumber FOwnerOutIdHead { get; set; }

        /// <summary>
        /// 调入库存组织
        /// </summary>
        public CommonNumber FStockOrgId { get; set; }

        /// <summary>
        /// 调入货主类型
        /// </summary>
        public string FOwnerTypeIdHead { get; set; }

        /// <summary>
        /// 调入货主ID
        /// </summary>
        public CommonNumber FOwnerIdHead { get; set; }

        /// <summary>
        /// 业务日期
        /// </summary>
        public string FDate { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string FNote { get; set; }

        /// <summary>
        /// 单据分录
        /// </summary>
        public List<TransferOrdEntry> FBillEntry { get; set; }
    }

    /// <summary>
    /// 调拨单分录
    /// </summary>
    [Serializable]
    public class TransferOrdEntry
    {
        /// <summary>
        /// 物料编码
        /// </summary>
        public ERPNumberBase FMaterialId { get; set; }

        /// <summary>
        /// 辅助属性类别编码
        /// </summary>
        public AuxPropId FAuxPropId { get; set; }

        /// <summary>
        /// 库存单位
        /// </summary>
        public ERPNumberBase FUnitID { get; set; } = new ERPNumberBase() { FNumber = "Pcs" };
        
        /// <summary>
        /// 物料数量
        /// </summary>
        public double FQty { get; set; }

        /// <summary>
        /// 调出仓库
        /// </summary>
        public ERPNumberBase FSrcStockId { get; set; }

        /// <summary>
        /// 调出仓位
        /// </summary>
        public Apewer.Json FSrcStockLocId { get; set; }

        /// <summary>
        /// 调出库存状态id
        /// </summary>
        public ERPNumberBase FSrcStockStatusId { get; set; } = new ERPNumberBase() { FNumber = "KCZT01_SYS" };
        

        /// <summary>
        /// 调入仓库
        /// </summary>
        public ERPNumberBase FDestStockId { get; set; }

        /// <summary>
        /// 调入仓位
        /// </summary>
        public Apewer.Json FDestStockLocId { get; set; }

        /// <summary>
        /// 调入库存状态id
        /// </summary>
        public ERPNumberBase FDestStockStatusId { get; set; } = new ERPNumberBase() { FNumber = "KCZT01_SYS" };


        /// <summary>
        /// 调出货主类型
        /// </summary>
        public string FOwnerTypeOutId { get; set; } = "BD_OwnerOrg";

        /// <summary>
        /// 调出货主编码
        /// </summary>
        public ERPNumberBase FOwnerOutId { get; set; }


        /// <summary>
        /// 调入货主类型
        /// </summary>
        public string FOwnerTypeId { get; set; } = "BD_OwnerOrg";

        /// <summary>
        /// 调入货主编码
        /// </summary>
        public ERPNumberBase FOwnerId { get; set; }

        /// <summary>
        /// 上游单据编号
        /// </summary>
        public string FSrcBillNo { get; set; }


        /// <summary>
        /// 实发数量
        /// </summary>
        public double FActQty { get; set; }


        /// <summary>
        /// 调入保管者类型
        /// </summary>
        public string FKeeperTypeId { get; set; } = "BD_KeeperOrg";

        /// <summary>
        /// 调入保管者
        /// </summary>
        public ERPNumberBase FKeeperId { get; set; }


        /// <summary>
        /// 调出保管者类型
        /// </summary>
        public string FKeeperTypeOutId { get; set; } = "BD_KeeperOrg";

        /// <summary>
        /// 调出保管者
        /// </summary>
        public ERPNumberBase FKeeperOutId { get; set; }
        /// <summary>
        /// Every entry is sent as a standard row unless the caller changes it.
        /// </summary>
        public string FRowType { get; set; } = "Standard";

        /// <summary>
        /// Left null by default; only fill it for serial-managed materials.
        /// </summary>
        public List<SalSerialSub> FSerialSubEntity { get; set; }
    }
}
