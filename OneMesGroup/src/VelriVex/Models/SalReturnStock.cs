/*
 * Request models for saving a sales return bill, laid out like the outbound models.
 * SalReturnSaveRequest wraps a SalReturnModel header, which holds a SalReturnSubHeadEntity and an
 * FEntity list of SalReturnEntity rows, and the rows reuse SalSerialSub for serial numbers.
 * Initializers preset the flags, bill type, owner types, transfer business type, unit, return
 * type, row type, stock status and a source link. SalReturnStock has no access modifier, so it is
 * internal.
 */
using System;
using System.Collections.Generic;

namespace One.MesGroup.VelriVex.Models {

    class SalReturnStock {
        public readonly string FormId = "SAL_RETURNSTOCK";
    }

    [Serializable]
    public class SalReturnSaveRequest {
        public Boolean IsDeleteEntry { get; set; } = true;
        public Boolean IsAutoSubmitAndAudit { get; set; } = true;
        public Boolean IsAutoAdjustField { get; set; } = true;
        public Boolean IsEntryBatchFill { get; set; }
        public SalReturnModel Model { get; set; }
    }

    [Serializable]
    public class SalReturnModel {
        public long FId { get; set; }
        public string FDate { get; set; }
        /// <summary>
        /// FBillType and FTransferBizType each get a new ERPNumberBase for every model, so
        /// assigning FNumber on one model does not affect another.
        /// </summary>
        public ERPNumberBase FBillType { get; set; } = new ERPNumberBase { FNumber = "XSTHD01_SYS" };
        public ERPNumberBase FSaleOrgId { get; set; }
        public ERPNumberBase FRetcustId { get; set; }
        public ERPNumberBase FSaledeptid { get; set; }
        public ERPNumberBase FSalesManId { get; set; }
        public ERPNumberBase FStockOrgId { get; set; }
        public ERPNumberBase FReceiveCustId { get; set; }
        public ERPNumberBase FSettleCustId { get; set; }
        public ERPNumberBase FPayCustId { get; set; }
        public ERPNumberBase FOwnerIdHead { get; set; }
        public string FOwnerTypeIdHead { get; set; } = "BD_OwnerOrg";
        public ERPNumberBase FTransferBizType { get; set; } = new ERPNumberBase { FNumber = "OverOrgSal" };
        /// <summary>
        /// A List, null until assigned. The outbound model uses an array in the same role, so
        /// shared code cannot treat both FEntity members as one type.
        /// </summary>
        public List<SalReturnEntity> FEntity { get; set; }
        public SalReturnSubHeadEntity SubHeadEntity { get; set; }
    }

    [Serializable]
    public class SalReturnSubHeadEntity {
        public ERPNumberBase FSettleCurrId { get; set; }
        public ERPNumberBase FSettleOrgId { get; set; }
        public ERPNumberBase FChageCondition { get; set; }
        public ERPNumberBase FLocalCurrId { get; set; }
        public ERPNumberBase FExchangeTypeId { get; set; }
        public double FExchangeRate { get; set; }
    }

    [Serializable]
    public class SalReturnEntity {
        public ERPNumberBase FMaterialId { get; set; }
        public AuxPropId FAuxPropId { get; set; }
        public double FRealQty { get; set; }
        public ERPNumberBase FUnitID { get; set; } = new ERPNumberBase { FNumber = "Pcs" };
        public ERPNumberBase FReturnType { get; set; } = new ERPNumberBase { FNumber = "THLX01_SYS" };
        public string FOwnerTypeId { get; set; } = "BD_OwnerOrg";
        public ERPNumberBase FOwnerId { get; set; }
        public ERPNumberBase FStockId { get; set; }
        public Apewer.Json FStocklocId { get; set; }
        public ERPNumberBase FStockstatusId { get; set; } = new ERPNumberBase { FNumber = "KCZT01_SYS" };
        /// <summary>
        /// FDeliveryDate and FINSTOCKDATE are strings, so their format is whatever the caller
        /// writes.
        /// </summary>
        public string FDeliveryDate { get; set; }
        public string FSrcBillNo { get; set; }
        public string FRowType { get; set; } = "Standard";
        public double FSalUnitQty { get; set; }
        public double FSalBaseQty { get; set; }
        /// <summary>
        /// FSOEntryId is a string, unlike the numeric ids in the other row models.
        /// </summary>
        public string FSOEntryId { get; set; }
        public bool FIsReturnCheck { get; set; }
        public string FSrcBillTypeID { get; set; } = "SAL_RETURNNOTICE";
        public string FINSTOCKDATE { get; set; }
        /// <summary>
        /// Each entity gets its own link entry, whose rule id and table name match the default
        /// FSrcBillTypeID. Changing one does not update the other.
        /// </summary>
        public FEntityLink[] FEntity_Link { get; set; } = new FEntityLink[] {
            new FEntityLink {
                FEntity_Link_FRuleId = "SalReturnNotice-SalReturnStock",
                FEntity_Link_FSTableName = "T_SAL_RETURNNOTICEENTRY"
            }
        };
        public List<SalSerialSub> FSerialSubEntity { get; set; }
    }
}
