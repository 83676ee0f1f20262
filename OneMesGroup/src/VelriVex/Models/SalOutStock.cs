/*
 * Request models for saving a sales outbound bill. SalOutSaveRequest wraps a SalOutModel header,
 * which holds a SalOutSubHeadEntity of settlement and currency data and an array of SalOutEntity
 * rows, each optionally listing SalSerialSub serial numbers. Initializers preset the flags, bill
 * type, owner types, units, row type, stock status and a source link, so callers mostly fill
 * organizations, customers, materials and quantities. SalOutStock has no access modifier, so it is
 * internal and its FormId is reachable only inside this assembly.
 */
using System;
using System.Collections.Generic;

namespace One.MesGroup.VelriVex.Models {

    class SalOutStock {
        public readonly string FormId = "SAL_OUTSTOCK";
    }

    /// <summary>
    /// Three flags start true and IsEntryBatchFill starts false. A caller changes any of them by
    /// assigning a new value.
    /// </summary>
    [Serializable]
    public class SalOutSaveRequest {
        public Boolean IsDeleteEntry { get; set; } = true;
        public Boolean IsAutoSubmitAndAudit { get; set; } = true;
        public Boolean IsAutoAdjustField { get; set; } = true;
        public Boolean IsEntryBatchFill { get; set; }
        public SalOutModel Model { get; set; }
    }

    [Serializable]
    public class SalOutModel {
        public long FId { get; set; }
        public string FDate { get; set; }
        public ERPNumberBase FSaleOrgId { get; set; }
        public ERPNumberBase FCustomerID { get; set; }
        public ERPNumberBase FSaleDeptID { get; set; }
        public ERPNumberBase FReceiverID { get; set; }
        public ERPNumberBase FSalesManID { get; set; }
        public ERPNumberBase FStockOrgId { get; set; }
        public ERPNumberBase FSettleID { get; set; }
        public ERPNumberBase FPayerID { get; set; }
        public ERPNumberBase FBillType { get; set; } = new ERPNumberBase() { FNumber = "XSCKD01_SYS" };
        public ERPNumberBase FOwnerIdHead { get; set; }
        public string FOwnerTypeIdHead { get; set; } = "BD_OwnerOrg";
        public SalOutSubHeadEntity SubHeadEntity { get; set; }
        public SalOutEntity[] FEntity { get; set; }
    }

    [Serializable]
    public class SalOutSubHeadEntity {
        public long FEntryId { get; set; }
        public ERPNumberBase FSettleCurrID { get; set; }
        public ERPNumberBase FSettleOrgID { get; set; }
        public bool FIsIncludedTax { get; set; }
        public ERPNumberBase FLocalCurrID { get; set; }
        public ERPNumberBase FExchangeTypeID { get; set; }
        /// <summary>
        /// FExchangeRate defaults to 0 and the bool flags to false, so an unset rate cannot be told
        /// apart from a zero rate.
        /// </summary>
        public double FExchangeRate { get; set; }
        public bool FIsPriceExcludeTax { get; set; }
    }

    [Serializable]
    public class SalOutEntity {
        public long FENTRYID { get; set; }
        public ERPNumberBase FMaterialID { get; set; }
        public AuxPropId FAuxPropId { get; set; }
        public double FRealQty { get; set; }
        public double FMustQty { get; set; }
        /// <summary>
        /// FUnitID and FSalUnitID both default to the same unit number, so only rows counted in
        /// another unit need either one set.
        /// </summary>
        public ERPNumberBase FUnitID { get; set; } = new ERPNumberBase { FNumber = "Pcs" };
        public string FRowType { get; set; } = "Standard";
        public ERPNumberBase FOwnerID { get; set; }
        public string FOwnerTypeID { get; set; } = "BD_OwnerOrg";
        public ERPNumberBase FStockID { get; set; }
        public Apewer.Json FStockLocId { get; set; }
        public ERPNumberBase FStockStatusID { get; set; } = new ERPNumberBase { FNumber = "KCZT01_SYS" };
        public string FSrcBillNo { get; set; }
        public string FSrcType { get; set; } = "SAL_DELIVERYNOTICE";
        public double FSALUNITQTY { get; set; }
        public ERPNumberBase FSalUnitID { get; set; } = new ERPNumberBase { FNumber = "Pcs" };
        public double FSALBASEQTY { get; set; }
        public bool FOUTCONTROL { get; set; }
        /// <summary>
        /// Each entity gets a new one-element array. Its rule id and table name match the default
        /// FSrcType, and changing FSrcType leaves them unchanged.
        /// </summary>
        public FEntityLink[] FEntity_Link { get; set; } = new FEntityLink[] {
            new FEntityLink {
                FEntity_Link_FRuleId = "DeliveryNotice-OutStock",
                FEntity_Link_FSTableName = "T_SAL_DELIVERYNOTICEENTRY"
            }
        };
        public List<SalSerialSub> FSerialSubEntity { get; set; }
    }

    /// <summary>
    /// Carries only the serial number text, with no id. SalReturnEntity uses the same type.
    /// </summary>
    [Serializable]
    public class SalSerialSub {
        public string FSerialNo { get; set; }
    }
}
