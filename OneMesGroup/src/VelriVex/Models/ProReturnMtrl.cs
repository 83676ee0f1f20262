/*
 * Request models for saving a material return bill. ReturnMtrlSaveRequest wraps a ReturnMtrlModel
 * header whose FEntity list holds ReturnMtrlEntity rows. Initializers preset the bill type, return
 * type, stock, stock status, keeper and owner types, the return check flag and a source link,
 * leaving materials, quantities and order references to the caller.
 */
using System;

namespace One.MesGroup.VelriVex.Models {

    public class PrdReturnMtrl {
        public readonly string FormId = "PRD_ReturnMtrl";
    }

    /// <summary>
    /// Unlike the other save requests, this one has no IsAutoSubmitAndAudit flag. IsEntryBatchFill
    /// has no initializer, so it starts false.
    /// </summary>
    [Serializable]
    public class ReturnMtrlSaveRequest {
        public bool IsDeleteEntry { get; set; } = true;
        public bool IsAutoAdjustField { get; set; } = true;
        public bool IsEntryBatchFill { get; set; }
        public ReturnMtrlModel Model { get; set; }
    }

    [Serializable]
    public class ReturnMtrlModel {
        public long FId { get; set; }
        public string FDate { get; set; }
        public ERPNumberBase FBillType { get; set; } = new ERPNumberBase { FNumber = "SCTLD01_SYS" };
        public ERPNumberBase FStockOrgId { get; set; }
        public ERPNumberBase FPrdOrgId { get; set; }
        /// <summary>
        /// A List rather than an array, and null until assigned, so rows go into a list the caller
        /// creates.
        /// </summary>
        public System.Collections.Generic.List<ReturnMtrlEntity> FEntity { get; set; }
    }

    public class ReturnMtrlEntity {
        public string FReturnType { get; set; } = "1";
        public ERPNumberBase FMaterialId { get; set; }
        public ERPNumberBase FUnitID { get; set; }
        public double FAPPQty { get; set; }
        public double FQty { get; set; }
        public ERPNumberBase FLot { get; set; }
        /// <summary>
        /// Every row defaults to the same stock number until the caller sets FStockId.
        /// </summary>
        public ERPNumberBase FStockId { get; set; } = new ERPNumberBase { FNumber = "CK017" };
        public string FSrcBillNo { get; set; }
        public long FEntrySrcEntrySeq { get; set; }
        public string FPPBomBillNo { get; set; }
        public ERPNumberBase FParentMaterialId { get; set; }
        public long FPPBOMEntryId { get; set; }
        /// <summary>
        /// FMoId and FMoEntryId are strings here, while FPPBOMEntryId and the source ids are long.
        /// </summary>
        public string FMoId { get; set; }
        public string FSrcBillType { get; set; } = "PRD_PPBOM";
        public double FBASESTOCKQTY { get; set; }
        public string FMoBillNo { get; set; }
        public bool FCheckReturnMtrl { get; set; } = true;
        public string FMoEntryId { get; set; }
        public ERPNumberBase FStockStatusId { get; set; } = new ERPNumberBase { FNumber = "KCZT01_SYS" };
        public ERPNumberBase FKeeperId { get; set; }
        public string FKeeperTypeId { get; set; } = "BD_KeeperOrg";
        public ERPNumberBase FOwnerId { get; set; }
        public string FOwnerTypeId { get; set; } = "BD_OwnerOrg";
        public long FEntrySrcEnteryId { get; set; }
        public long FEntrySrcInterId { get; set; }
        public string FProduceDate { get; set; }
        public string FExpiryDate { get; set; }
        public ERPNumberBase FWorkShopId1 { get; set; }
        public ERPNumberBase FParentOwnerId { get; set; }
        public string FParentOwnerTypeId { get; set; } = "BD_OwnerOrg";
        /// <summary>
        /// Built for each instance. Its rule id and table name pair with the default FSrcBillType,
        /// but neither follows the other if one of them is changed.
        /// </summary>
        public FEntityLink[] FEntity_Link { get; set; } = new FEntityLink[] {
            new FEntityLink {
                FEntity_Link_FRuleId = "PRD_PPBOM2RETURNMTRL",
                FEntity_Link_FSTableName = "T_PRD_PPBOMENTRY"
            }
        };
    }
}
