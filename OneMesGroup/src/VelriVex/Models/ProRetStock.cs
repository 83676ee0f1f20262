/*
 * Request models for saving a return stock bill. RetStockSaveRequest wraps a RetStockModel header,
 * which holds RetStockEntity rows, and each row may list RetStockSerialSub serial rows. Property
 * initializers preset the save flags, bill type, owner types, stock status and source link, so a
 * caller usually fills only ids, quantities and references.
 */
using System;

namespace One.MesGroup.VelriVex.Models {

    public class PrdRetStock {
        public readonly string FormId = "PRD_RetStock";
    }

    /// <summary>
    /// All three flags start true, so a caller that wants any of these behaviors off has to set
    /// that flag to false explicitly.
    /// </summary>
    [Serializable]
    public class RetStockSaveRequest {
        public Boolean IsDeleteEntry { get; set; } = true;
        public Boolean IsAutoSubmitAndAudit { get; set; } = true;
        public Boolean IsAutoAdjustField { get; set; } = true;
        public RetStockModel Model { get; set; }
    }

    [Serializable]
    public class RetStockModel {
        public long FId { get; set; }
        public string FDate { get; set; }
        public ERPNumberBase FBillType { get; set; } = new ERPNumberBase { FNumber = "SCTK01_SYS" };
        public ERPNumberBase FStockOrgId { get; set; }
        public ERPNumberBase FPrdOrgId { get; set; }
        public string FOwnerTypeId0 { get; set; } = "BD_OwnerOrg";
        public RetStockEntity[] FEntity { get; set; }
    }

    [Serializable]
    public class RetStockEntity {
        public string FProductType { get; set; } = "1";
        public ERPNumberBase FMaterialId { get; set; }
        /// <summary>
        /// FMustQty and FRealQty are strings rather than numbers, so the caller formats the
        /// quantity text itself.
        /// </summary>
        public string FMustQty { get; set; }
        public string FRealQty { get; set; }
        public string FOwnerTypeId { get; set; } = "BD_OwnerOrg";
        public ERPNumberBase FOwnerId0 { get; set; }
        public ERPNumberBase FStockId { get; set; }
        public Apewer.Json FStockLocId { get; set; }
        public ERPNumberBase FWorkShopId1 { get; set; }
        public string FMoBillNo { get; set; }
        public AuxPropId FAuxPropId { get; set; }
        public long FMoId { get; set; }
        public long FMoEntryId { get; set; }
        /// <summary>
        /// FMoEntrySeq starts at 1, not 0, and stays 1 unless it is set.
        /// </summary>
        public long FMoEntrySeq { get; set; } = 1;
        public string FSrcBillNo { get; set; }
        public long FSrcInterId { get; set; }
        public long FSrcEntryId { get; set; }
        public long FSrcEntrySeq { get; set; }
        public string FInStockType { get; set; } = "1";
        public ERPNumberBase FStockStatusId { get; set; } = new ERPNumberBase { FNumber = "KCZT01_SYS" };
        public string FSrcBillType { get; set; } = "PRD_INSTOCK";
        public Boolean FISBACKFLUSH { get; set; } = true;
        public long FMOMAINENTRYID { get; set; }
        /// <summary>
        /// The initializer runs for each instance, so each entity gets its own one-element link
        /// array. The array is set apart from FSrcBillType, so changing the source type leaves this
        /// rule id and table name as they are.
        /// </summary>
        public FEntityLink[] FEntity_Link { get; set; } = new FEntityLink[] {
            new FEntityLink {
                FEntity_Link_FRuleId = "InStock2ReStockConvert",
                FEntity_Link_FSTableName = "T_PRD_INSTOCKENTRY"
            }
        };
        public System.Collections.Generic.List<RetStockSerialSub> FSerialSubEntity { get; set; }
    }

    [Serializable]
    public class RetStockSerialSub {
        public string FSerialNo { get; set; }
        public ERPNumberBase FSerialId { get; set; }
    }
}
