/*
 * Holds the values of one TreeEntity as a plain mutable data object: each value sits in a private
 * field behind a public get and set, with no checks, conversions or side effects. Nested values
 * use small classes declared here that derive from NumberBase or UserBase without adding members,
 * so they differ only by type name. SerialSubEntity, built the same way, fills an array on the
 * entity. NumberBase and UserBase come from outside this file, and every type here carries the
 * Serializable attribute.
 */
namespace One.MesGroup.SyveLix.Models.PRDMo {
    using System;
    using One.MesGroup.VelriVex.Models;
    
    
    [System.SerializableAttribute()]
    public class TreeEntity {
        
        /// <summary>
        /// Unset fields keep language defaults: 0 for each long, false for each bool, and null for
        /// strings, objects, typed references and the array. A zero therefore can't be told apart
        /// from a value never assigned.
        /// </summary>
        private long fEntryIdField;
        
        private string fProductTypeField;
        
        /// <summary>
        /// Reference-typed fields such as this one stay null until assigned, so reaching into them
        /// through the property needs a null check.
        /// </summary>
        private MaterialId fMaterialIdField;
        
        /// <summary>
        /// Stored as WorkGroupId even though the name says WorkShop. WorkShopId, declared further
        /// down, is a sibling class and can't be assigned here.
        /// </summary>
        private WorkGroupId fWorkShopIDField;
        
        private UnitId fUnitIdField;
        
        /// <summary>
        /// Quantities are long, so they hold whole numbers only, within the signed 64-bit range.
        /// </summary>
        private long fQtyField;
        
        private long fYieldQtyField;
        
        /// <summary>
        /// Dates and times are kept as raw strings, and nothing here parses or validates their
        /// format.
        /// </summary>
        private string fPlanStartDateField;
        
        private string fPlanFinishDateField;
        
        private RequestOrgId fRequestOrgIdField;
        
        private BomId fBomIdField;
        
        /// <summary>
        /// Flags are bool and start as false.
        /// </summary>
        private bool fISBACKFLUSHField;
        
        /// <summary>
        /// The property below is named FLot like its type. C# allows this, and inside the class the
        /// name resolves to the type wherever a type is expected.
        /// </summary>
        private FLot fLotField;
        
        private StockInOrgId fStockInOrgIdField;
        
        /// <summary>
        /// Base-prefixed values such as this one are stored apart from their unprefixed
        /// counterparts. Setting one leaves the other unchanged.
        /// </summary>
        private long fBaseYieldQtyField;
        
        private string fReqTypeField;
        
        private long fPriorityField;
        
        private string fSrcBillTypeField;
        
        /// <summary>
        /// FSTOCKREADY is a long, not a bool, and so is FISNEWLC further down.
        /// </summary>
        private long fSTOCKREADYField;
        
        private long fBaseStockReadyField;
        
        private long fBaseRepairQtyField;
        
        private long fRepairQtyField;
        
        private long fBaseStockInScrapSelQtyField;
        
        private long fStockInScrapSelQtyField;
        
        private long fBaseStockInScrapQtyField;
        
        private long fStockInScrapQtyField;
        
        private long fBaseRptFinishQtyField;
        
        private long fRptFinishQtyField;
        
        private string fMTONOField;
        
        private long fStockInFailSelAuxQtyField;
        
        private long fStockInUlRatioField;
        
        /// <summary>
        /// Typed object, so any value can be stored here. Callers must cast it back to whatever
        /// they expect.
        /// </summary>
        private object fAuxPropIdField;
        
        private string fInStockOwnerTypeIdField;
        
        private long fBaseStockInLimitHField;
        
        private InStockOwnerId fInStockOwnerIdField;
        
        private string fSrcBillNoField;
        
        private string fInStockTypeField;
        
        private long fStockInLlRatioField;
        
        private bool fCheckProductField;
        
        private string fOutPutOptQueueField;
        
        private long fBaseStockInLimitLField;
        
        private long fBaseUnitQtyField;
        
        private long fRepQuaSelAuxQtyField;
        
        private long fRepQuaAuxQtyField;
        
        private long fRepFailSelAuxQtyField;
        
        private string fMemoItemField;
        
        private string fNOTECOBYField;
        
        private RoutingId fRoutingIdField;
        
        private long fRepFailAuxQtyField;
        
        private long fStockInQuaAuxQtyField;
        
        private long fStockInQuaSelAuxQtyField;
        
        private long fStockInReMadeSelQtyField;
        
        private long fStockInFailAuxQtyField;
        
        private long fStockInQuaSelQtyField;
        
        private long fStockInQuaQtyField;
        
        private BaseUnitId fBaseUnitIdField;
        
        private long fStockInFailSelQtyField;
        
        private StockId fStockIdField;
        
        private long fStockInFailQtyField;
        
        private long fRepQuaSelQtyField;
        
        /// <summary>
        /// Also typed object, like FAuxPropId, and null until assigned.
        /// </summary>
        private object fStockLocIdField;
        
        private long fRepQuaQtyField;
        
        private long fStockInLimitHField;
        
        private long fRepFailSelQtyField;
        
        private long fRepFailQtyField;
        
        private long fStockInLimitLField;
        
        private long fOperIdField;
        
        private ProcessId fProcessIdField;
        
        private long fCostRateField;
        
        private string fCreateTypeField;
        
        private long fYieldRateField;
        
        private long fGroupField;
        
        private long fNoStockInQtyField;
        
        /// <summary>
        /// FParentRowId and FRowId are plain strings. This class keeps no link or check between
        /// rows.
        /// </summary>
        private string fParentRowIdField;
        
        private long fRowExpandTypeField;
        
        private long fBaseNoStockInQtyField;
        
        private string fRowIdField;
        
        private REMWorkShopId fREMWorkShopIdField;
        
        private long fScheduleSeqField;
        
        private string fCloseTypeField;
        
        private string fScheduleStartTimeField;
        
        /// <summary>
        /// FForceCloserId and the fields typed ConfirmId, ReleaseId, StartID and FinishId use
        /// UserBase-derived classes. The other single-value reference fields use NumberBase-derived
        /// ones.
        /// </summary>
        private ForceCloserId fForceCloserIdField;
        
        private string fScheduleFinishTimeField;
        
        private SNUnitID fSNUnitIDField;
        
        private long fSNQtyField;
        
        private long fScheduleProcSplitField;
        
        private long fReStkQuaQtyField;
        
        private long fBaseReStkQuaQtyField;
        
        private long fReStkFailQtyField;
        
        private long fBaseReStkFailQtyField;
        
        private long fReStkScrapQtyField;
        
        private long fBaseReStkScrapQtyField;
        
        private long fReStkReMadeQtyField;
        
        private long fStockInReMadeQtyField;
        
        private long fBaseReStkReMadeQtyField;
        
        private string fScheduleStatusField;
        
        private string fPickMtrlStatusField;
        
        private long fISNEWLCField;
        
        private string fSrcSplitBillNoField;
        
        private long fSrcSplitSeqField;
        
        private long fSrcSplitEntryIdField;
        
        private long fSrcSplitIdField;
        
        private long fSRCBOMENTRYIDField;
        
        private bool fMOChangeFlagField;
        
        private long fBaseStockInReMadeSelQtyField;
        
        private string fCloseReasonField;
        
        private bool fIsFirstInspectField;
        
        private string fFirstInspectStatusField;
        
        private ConfirmId fConfirmIdField;
        
        private ReleaseId fReleaseIdField;
        
        private StartID fStartIDField;
        
        private FinishId fFinishIdField;
        
        private long fBaseSampleDamageQtyField;
        
        private long fSampleDamageQtyField;
        
        private bool fISENABLESCHEDULEField;
        
        private string fPathEntryIdField;
        
        private long fPPBOMENTRYIDField;
        
        private long fBOMENTRYIDField;
        
        private bool fISMRPCALField;
        
        private string fSrcFormIDField;
        
        private bool fIsMRPField;
        
        private string fFirstQCControlTypeField;
        
        private bool fIsGenerateOrderField;
        
        /// <summary>
        /// An array whose length is fixed once assigned. It is null until set.
        /// </summary>
        private SerialSubEntity[] fSerialSubEntityField;

        /// <summary>
        /// Each property below only reads or writes its backing field. None validates, notifies or
        /// derives a value.
        /// </summary>
        public long FEntryId {
            get {
                return this.fEntryIdField;
            }
            set {
                this.fEntryIdField = value;
            }
        }
        
        public string FProductType {
            get {
                return this.fProductTypeField;
            }
            set {
                this.fProductTypeField = value;
            }
        }
        
        public MaterialId FMaterialId {
            get {
                return this.fMaterialIdField;
            }
            set {
                this.fMaterialIdField = value;
            }
        }
        
        public WorkGroupId FWorkShopID {
            get {
                return this.fWorkShopIDField;
            }
            set {
                this.fWorkShopIDField = value;
            }
        }
        
        public UnitId FUnitId {
            get {
                return this.fUnitIdField;
            }
            set {
                this.fUnitIdField = value;
            }
        }
        
        public long FQty {
            get {
                return this.fQtyField;
            }
            set {
                this.fQtyField = value;
            }
        }
        
        public long FYieldQty {
            get {
                return this.fYieldQtyField;
            }
            set {
                this.fYieldQtyField = value;
            }
        }
        
        public string FPlanStartDate {
            get {
                return this.fPlanStartDateField;
            }
            set {
                this.fPlanStartDateField = value;
            }
        }
        
        public string FPlanFinishDate {
            get {
                return this.fPlanFinishDateField;
            }
            set {
                this.fPlanFinishDateField = value;
            }
        }
        
        public RequestOrgId FRequestOrgId {
            get {
                return this.fRequestOrgIdField;
            }
            set {
                this.fRequestOrgIdField = value;
            }
        }
        
        public BomId FBomId {
            get {
                return this.fBomIdField;
            }
            set {
                this.fBomIdField = value;
            }
        }
        
        public bool FISBACKFLUSH {
            get {
                return this.fISBACKFLUSHField;
            }
            set {
                this.fISBACKFLUSHField = value;
            }
        }
        
        public FLot FLot {
            get {
                return this.fLotField;
            }
            set {
                this.fLotField = value;
            }
        }
        
        public StockInOrgId FStockInOrgId {
            get {
                return this.fStockInOrgIdField;
            }
            set {
                this.fStockInOrgIdField = value;
            }
        }
        
        public long FBaseYieldQty {
            get {
                return this.fBaseYieldQtyField;
            }
            set {
                this.fBaseYieldQtyField = value;
            }
        }
        
        public string FReqType {
            get {
                return this.fReqTypeField;
            }
            set {
                this.fReqTypeField = value;
            }
        }
        
        public long FPriority {
            get {
                return this.fPriorityField;
            }
            set {
                this.fPriorityField = value;
            }
        }
        
        public string FSrcBillType {
            get {
                return this.fSrcBillTypeField;
            }
            set {
                this.fSrcBillTypeField = value;
            }
        }
        
        public long FSTOCKREADY {
            get {
                return this.fSTOCKREADYField;
            }
            set {
                this.fSTOCKREADYField = value;
            }
        }
        
        public long FBaseStockReady {
            get {
                return this.fBaseStockReadyField;
            }
            set {
                this.fBaseStockReadyField = value;
            }
        }
        
        public long FBaseRepairQty {
            get {
                return this.fBaseRepairQtyField;
            }
            set {
                this.fBaseRepairQtyField = value;
            }
        }
        
        public long FRepairQty {
            get {
                return this.fRepairQtyField;
            }
            set {
                this.fRepairQtyField = value;
            }
        }
        
        public long FBaseStockInScrapSelQty {
            get {
                return this.fBaseStockInScrapSelQtyField;
            }
            set {
                this.fBaseStockInScrapSelQtyField = value;
            }
        }
        
        public long FStockInScrapSelQty {
            get {
                return this.fStockInScrapSelQtyField;
            }
            set {
                this.fStockInScrapSelQtyField = value;
            }
        }
        
        public long FBaseStockInScrapQty {
            get {
                return this.fBaseStockInScrapQtyField;
            }
            set {
                this.fBaseStockInScrapQtyField = value;
            }
        }
        
        public long FStockInScrapQty {
            get {
                return this.fStockInScrapQtyField;
            }
            set {
                this.fStockInScrapQtyField = value;
            }
        }
        
        public long FBaseRptFinishQty {
            get {
                return this.fBaseRptFinishQtyField;
            }
            set {
                this.fBaseRptFinishQtyField = value;
            }
        }
        
        public long FRptFinishQty {
            get {
                return this.fRptFinishQtyField;
            }
            set {
                this.fRptFinishQtyField = value;
            }
        }
        
        public string FMTONO {
            get {
                return this.fMTONOField;
            }
            set {
                this.fMTONOField = value;
            }
        }
        
        public long FStockInFailSelAuxQty {
            get {
                return this.fStockInFailSelAuxQtyField;
            }
            set {
                this.fStockInFailSelAuxQtyField = value;
            }
        }
        
        public long FStockInUlRatio {
            get {
                return this.fStockInUlRatioField;
            }
            set {
                this.fStockInUlRatioField = value;
            }
        }
        
        /// <summary>
        /// Returns whatever object was stored, uncast.
        /// </summary>
        public object FAuxPropId {
            get {
                return this.fAuxPropIdField;
            }
            set {
                this.fAuxPropIdField = value;
            }
        }
        
        public string FInStockOwnerTypeId {
            get {
                return this.fInStockOwnerTypeIdField;
            }
            set {
                this.fInStockOwnerTypeIdField = value;
            }
        }
        
        public long FBaseStockInLimitH {
            get {
                return this.fBaseStockInLimitHField;
            }
            set {
                this.fBaseStockInLimitHField = value;
            }
        }
        
        public InStockOwnerId FInStockOwnerId {
            get {
                return this.fInStockOwnerIdField;
            }
            set {
                this.fInStockOwnerIdField = value;
            }
        }
        
        public string FSrcBillNo {
            get {
                return this.fSrcBillNoField;
            }
            set {
                this.fSrcBillNoField = value;
            }
        }
        
        public string FInStockType {
            get {
                return this.fInStockTypeField;
            }
            set {
                this.fInStockTypeField = value;
            }
        }
        
        public long FStockInLlRatio {
            get {
                return this.fStockInLlRatioField;
            }
            set {
                this.fStockInLlRatioField = value;
            }
        }
        
        public bool FCheckProduct {
            get {
                return this.fCheckProductField;
            }
            set {
                this.fCheckProductField = value;
            }
        }
        
        public string FOutPutOptQueue {
            get {
                return this.fOutPutOptQueueField;
            }
            set {
                this.fOutPutOptQueueField = value;
            }
        }
        
        public long FBaseStockInLimitL {
            get {
                return this.fBaseStockInLimitLField;
            }
            set {
                this.fBaseStockInLimitLField = value;
            }
        }
        
        public long FBaseUnitQty {
            get {
                return this.fBaseUnitQtyField;
            }
            set {
                this.fBaseUnitQtyField = value;
            }
        }
        
        public long FRepQuaSelAuxQty {
            get {
                return this.fRepQuaSelAuxQtyField;
            }
            set {
                this.fRepQuaSelAuxQtyField = value;
            }
        }
        
        public long FRepQuaAuxQty {
            get {
                return this.fRepQuaAuxQtyField;
            }
            set {
                this.fRepQuaAuxQtyField = value;
            }
        }
        
        public long FRepFailSelAuxQty {
            get {
                return this.fRepFailSelAuxQtyField;
            }
            set {
                this.fRepFailSelAuxQtyField = value;
            }
        }
        
        public string FMemoItem {
            get {
                return this.fMemoItemField;
            }
            set {
                this.fMemoItemField = value;
            }
        }
        
        public string FNOTECOBY {
            get {
                return this.fNOTECOBYField;
            }
            set {
                this.fNOTECOBYField = value;
            }
        }
        
        public RoutingId FRoutingId {
            get {
                return this.fRoutingIdField;
            }
            set {
                this.fRoutingIdField = value;
            }
        }
        
        public long FRepFailAuxQty {
            get {
                return this.fRepFailAuxQtyField;
            }
            set {
                this.fRepFailAuxQtyField = value;
            }
        }
        
        public long FStockInQuaAuxQty {
            get {
                return this.fStockInQuaAuxQtyField;
            }
            set {
                this.fStockInQuaAuxQtyField = value;
            }
        }
        
        public long FStockInQuaSelAuxQty {
            get {
                return this.fStockInQuaSelAuxQtyField;
            }
            set {
                this.fStockInQuaSelAuxQtyField = value;
            }
        }
        
        public long FStockInReMadeSelQty {
            get {
                return this.fStockInReMadeSelQtyField;
            }
            set {
                this.fStockInReMadeSelQtyField = value;
            }
        }
        
        public long FStockInFailAuxQty {
            get {
                return this.fStockInFailAuxQtyField;
            }
            set {
                this.fStockInFailAuxQtyField = value;
            }
        }
        
        public long FStockInQuaSelQty {
            get {
                return this.fStockInQuaSelQtyField;
            }
            set {
                this.fStockInQuaSelQtyField = value;
            }
        }
        
        public long FStockInQuaQty {
            get {
                return this.fStockInQuaQtyField;
            }
            set {
                this.fStockInQuaQtyField = value;
            }
        }
        
        public BaseUnitId FBaseUnitId {
            get {
                return this.fBaseUnitIdField;
            }
            set {
                this.fBaseUnitIdField = value;
            }
        }
        
        public long FStockInFailSelQty {
            get {
                return this.fStockInFailSelQtyField;
            }
            set {
                this.fStockInFailSelQtyField = value;
            }
        }
        
        public StockId FStockId {
            get {
                return this.fStockIdField;
            }
            set {
                this.fStockIdField = value;
            }
        }
        
        public long FStockInFailQty {
            get {
                return this.fStockInFailQtyField;
            }
            set {
                this.fStockInFailQtyField = value;
            }
        }
        
        public long FRepQuaSelQty {
            get {
                return this.fRepQuaSelQtyField;
            }
            set {
                this.fRepQuaSelQtyField = value;
            }
        }
        
        public object FStockLocId {
            get {
                return this.fStockLocIdField;
            }
            set {
                this.fStockLocIdField = value;
            }
        }
        
        public long FRepQuaQty {
            get {
                return this.fRepQuaQtyField;
            }
            set {
                this.fRepQuaQtyField = value;
            }
        }
        
        public long FStockInLimitH {
            get {
                return this.fStockInLimitHField;
            }
            set {
                this.fStockInLimitHField = value;
            }
        }
        
        public long FRepFailSelQty {
            get {
                return this.fRepFailSelQtyField;
            }
            set {
                this.fRepFailSelQtyField = value;
            }
        }
        
        public long FRepFailQty {
            get {
                return this.fRepFailQtyField;
            }
            set {
                this.fRepFailQtyField = value;
            }
        }
        
        public long FStockInLimitL {
            get {
                return this.fStockInLimitLField;
            }
            set {
                this.fStockInLimitLField = value;
            }
        }
        
        public long FOperId {
            get {
                return this.fOperIdField;
            }
            set {
                this.fOperIdField = value;
            }
        }
        
        public ProcessId FProcessId {
            get {
                return this.fProcessIdField;
            }
            set {
                this.fProcessIdField = value;
            }
        }
        
        public long FCostRate {
            get {
                return this.fCostRateField;
            }
            set {
                this.fCostRateField = value;
            }
        }
        
        public string FCreateType {
            get {
                return this.fCreateTypeField;
            }
            set {
                this.fCreateTypeField = value;
            }
        }
        
        public long FYieldRate {
            get {
                return this.fYieldRateField;
            }
            set {
                this.fYieldRateField = value;
            }
        }
        
        public long FGroup {
            get {
                return this.fGroupField;
            }
            set {
                this.fGroupField = value;
            }
        }
        
        public long FNoStockInQty {
            get {
                return this.fNoStockInQtyField;
            }
            set {
                this.fNoStockInQtyField = value;
            }
        }
        
        public string FParentRowId {
            get {
                return this.fParentRowIdField;
            }
            set {
                this.fParentRowIdField = value;
            }
        }
        
        public long FRowExpandType {
            get {
                return this.fRowExpandTypeField;
            }
            set {
                this.fRowExpandTypeField = value;
            }
        }
        
        public long FBaseNoStockInQty {
            get {
                return this.fBaseNoStockInQtyField;
            }
            set {
                this.fBaseNoStockInQtyField = value;
            }
        }
        
        public string FRowId {
            get {
                return this.fRowIdField;
            }
            set {
                this.fRowIdField = value;
            }
        }
        
        public REMWorkShopId FREMWorkShopId {
            get {
                return this.fREMWorkShopIdField;
            }
            set {
                this.fREMWorkShopIdField = value;
            }
        }
        
        public long FScheduleSeq {
            get {
                return this.fScheduleSeqField;
            }
            set {
                this.fScheduleSeqField = value;
            }
        }
        
        public string FCloseType {
            get {
                return this.fCloseTypeField;
            }
            set {
                this.fCloseTypeField = value;
            }
        }
        
        public string FScheduleStartTime {
            get {
                return this.fScheduleStartTimeField;
            }
            set {
                this.fScheduleStartTimeField = value;
            }
        }
        
        public ForceCloserId FForceCloserId {
            get {
                return this.fForceCloserIdField;
            }
            set {
                this.fForceCloserIdField = value;
            }
        }
        
        public string FScheduleFinishTime {
            get {
                return this.fScheduleFinishTimeField;
            }
            set {
                this.fScheduleFinishTimeField = value;
            }
        }
        
        public SNUnitID FSNUnitID {
            get {
                return this.fSNUnitIDField;
            }
            set {
                this.fSNUnitIDField = value;
            }
        }
        
        public long FSNQty {
            get {
                return this.fSNQtyField;
            }
            set {
                this.fSNQtyField = value;
            }
        }
        
        public long FScheduleProcSplit {
            get {
                return this.fScheduleProcSplitField;
            }
            set {
                this.fScheduleProcSplitField = value;
            }
        }
        
        public long FReStkQuaQty {
            get {
                return this.fReStkQuaQtyField;
            }
            set {
                this.fReStkQuaQtyField = value;
            }
        }
        
        public long FBaseReStkQuaQty {
            get {
                return this.fBaseReStkQuaQtyField;
            }
            set {
                this.fBaseReStkQuaQtyField = value;
            }
        }
        
        public long FReStkFailQty {
            get {
                return this.fReStkFailQtyField;
            }
            set {
                this.fReStkFailQtyField = value;
            }
        }
        
        public long FBaseReStkFailQty {
            get {
                return this.fBaseReStkFailQtyField;
            }
            set {
                this.fBaseReStkFailQtyField = value;
            }
        }
        
        public long FReStkScrapQty {
            get {
                return this.fReStkScrapQtyField;
            }
            set {
                this.fReStkScrapQtyField = value;
            }
        }
        
        public long FBaseReStkScrapQty {
            get {
                return this.fBaseReStkScrapQtyField;
            }
            set {
                this.fBaseReStkScrapQtyField = value;
            }
        }
        
        public long FReStkReMadeQty {
            get {
                return this.fReStkReMadeQtyField;
            }
            set {
                this.fReStkReMadeQtyField = value;
            }
        }
        
        public long FStockInReMadeQty {
            get {
                return this.fStockInReMadeQtyField;
            }
            set {
                this.fStockInReMadeQtyField = value;
            }
        }
        
        public long FBaseReStkReMadeQty {
            get {
                return this.fBaseReStkReMadeQtyField;
            }
            set {
                this.fBaseReStkReMadeQtyField = value;
            }
        }
        
        public string FScheduleStatus {
            get {
                return this.fScheduleStatusField;
            }
            set {
                this.fScheduleStatusField = value;
            }
        }
        
        public string FPickMtrlStatus {
            get {
                return this.fPickMtrlStatusField;
            }
            set {
                this.fPickMtrlStatusField = value;
            }
        }
        
        public long FISNEWLC {
            get {
                return this.fISNEWLCField;
            }
            set {
                this.fISNEWLCField = value;
            }
        }
        
        public string FSrcSplitBillNo {
            get {
                return this.fSrcSplitBillNoField;
            }
            set {
                this.fSrcSplitBillNoField = value;
            }
        }
        
        public long FSrcSplitSeq {
            get {
                return this.fSrcSplitSeqField;
            }
            set {
                this.fSrcSplitSeqField = value;
            }
        }
        
        public long FSrcSplitEntryId {
            get {
                return this.fSrcSplitEntryIdField;
            }
            set {
                this.fSrcSplitEntryIdField = value;
            }
        }
        
        public long FSrcSplitId {
            get {
                return this.fSrcSplitIdField;
            }
            set {
                this.fSrcSplitIdField = value;
            }
        }
        
        public long FSRCBOMENTRYID {
            get {
                return this.fSRCBOMENTRYIDField;
            }
            set {
                this.fSRCBOMENTRYIDField = value;
            }
        }
        
        public bool FMOChangeFlag {
            get {
                return this.fMOChangeFlagField;
            }
            set {
                this.fMOChangeFlagField = value;
            }
        }
        
        public long FBaseStockInReMadeSelQty {
            get {
                return this.fBaseStockInReMadeSelQtyField;
            }
            set {
                this.fBaseStockInReMadeSelQtyField = value;
            }
        }
        
        public string FCloseReason {
            get {
                return this.fCloseReasonField;
            }
            set {
                this.fCloseReasonField = value;
            }
        }
        
        public bool FIsFirstInspect {
            get {
                return this.fIsFirstInspectField;
            }
            set {
                this.fIsFirstInspectField = value;
            }
        }
        
        public string FFirstInspectStatus {
            get {
                return this.fFirstInspectStatusField;
            }
            set {
                this.fFirstInspectStatusField = value;
            }
        }
        
        public ConfirmId FConfirmId {
            get {
                return this.fConfirmIdField;
            }
            set {
                this.fConfirmIdField = value;
            }
        }
        
        public ReleaseId FReleaseId {
            get {
                return this.fReleaseIdField;
            }
            set {
                this.fReleaseIdField = value;
            }
        }
        
        public StartID FStartID {
            get {
                return this.fStartIDField;
            }
            set {
                this.fStartIDField = value;
            }
        }
        
        public FinishId FFinishId {
            get {
                return this.fFinishIdField;
            }
            set {
                this.fFinishIdField = value;
            }
        }
        
        public long FBaseSampleDamageQty {
            get {
                return this.fBaseSampleDamageQtyField;
            }
            set {
                this.fBaseSampleDamageQtyField = value;
            }
        }
        
        public long FSampleDamageQty {
            get {
                return this.fSampleDamageQtyField;
            }
            set {
                this.fSampleDamageQtyField = value;
            }
        }
        
        public bool FISENABLESCHEDULE {
            get {
                return this.fISENABLESCHEDULEField;
            }
            set {
                this.fISENABLESCHEDULEField = value;
            }
        }
        
        public string FPathEntryId {
            get {
                return this.fPathEntryIdField;
            }
            set {
                this.fPathEntryIdField = value;
            }
        }
        
        public long FPPBOMENTRYID {
            get {
                return this.fPPBOMENTRYIDField;
            }
            set {
                this.fPPBOMENTRYIDField = value;
            }
        }
        
        public long FBOMENTRYID {
            get {
                return this.fBOMENTRYIDField;
            }
            set {
                this.fBOMENTRYIDField = value;
            }
        }
        
        public bool FISMRPCAL {
            get {
                return this.fISMRPCALField;
            }
            set {
                this.fISMRPCALField = value;
            }
        }
        
        public string FSrcFormID {
            get {
                return this.fSrcFormIDField;
            }
            set {
                this.fSrcFormIDField = value;
            }
        }
        
        public bool FIsMRP {
            get {
                return this.fIsMRPField;
            }
            set {
                this.fIsMRPField = value;
            }
        }
        
        public string FFirstQCControlType {
            get {
                return this.fFirstQCControlTypeField;
            }
            set {
                this.fFirstQCControlTypeField = value;
            }
        }
        
        public bool FIsGenerateOrder {
            get {
                return this.fIsGenerateOrderField;
            }
            set {
                this.fIsGenerateOrderField = value;
            }
        }
        
        /// <summary>
        /// Returns the stored array itself, so changes to its elements are seen by every holder of
        /// this entity.
        /// </summary>
        public SerialSubEntity[] FSerialSubEntity {
            get {
                return this.fSerialSubEntityField;
            }
            set {
                this.fSerialSubEntityField = value;
            }
        }
    }
    
    /// <summary>
    /// Like each subclass declared after it, MaterialId adds nothing to its base; its only effect
    /// is a distinct type for the matching property.
    /// </summary>
    [System.SerializableAttribute()]
    public class MaterialId : NumberBase {
    }
    
    [System.SerializableAttribute()]
    public class UnitId : NumberBase {
    }
    
    [System.SerializableAttribute()]
    public class RequestOrgId : NumberBase {
    }
    
    [System.SerializableAttribute()]
    public class BomId : NumberBase {
    }
    
    [System.SerializableAttribute()]
    public class FLot : NumberBase {
    }
    
    [System.SerializableAttribute()]
    public class StockInOrgId : NumberBase {
    }
    
    [System.SerializableAttribute()]
    public class InStockOwnerId : NumberBase {
    }
    
    [System.SerializableAttribute()]
    public class RoutingId : NumberBase {
    }
    
    [System.SerializableAttribute()]
    public class BaseUnitId : NumberBase {
    }
    
    [System.SerializableAttribute()]
    public class StockId : NumberBase {
    }
    
    [System.SerializableAttribute()]
    public class ProcessId : NumberBase {
    }
    
    [System.SerializableAttribute()]
    public class REMWorkShopId : NumberBase {
    }
    
    /// <summary>
    /// Derives from UserBase rather than NumberBase, as do ConfirmId, ReleaseId, StartID and
    /// FinishId.
    /// </summary>
    [System.SerializableAttribute()]
    public class ForceCloserId : UserBase {
    }
    
    [System.SerializableAttribute()]
    public class SNUnitID : NumberBase {
    }
    
    [System.SerializableAttribute()]
    public class ConfirmId : UserBase {
    }
    
    [System.SerializableAttribute()]
    public class ReleaseId : UserBase {
    }
    
    [System.SerializableAttribute()]
    public class StartID : UserBase {
    }
    
    [System.SerializableAttribute()]
    public class FinishId : UserBase {
    }
    
    /// <summary>
    /// The element type of TreeEntity.FSerialSubEntity, built the same way: private fields behind a
    /// plain get and set.
    /// </summary>
    [System.SerializableAttribute()]
    public class SerialSubEntity {
        
        private long fDetailIDField;
        
        private string fSerialNoField;
        
        /// <summary>
        /// Typed directly as NumberBase rather than a named subclass, so an instance of any
        /// NumberBase-derived class can be assigned.
        /// </summary>
        private NumberBase fSerialIdField;
        
        private long fSNRptSelQtyField;
        
        private long fSNStockInSelQtyField;
        
        private string fSerialNoteField;
        
        /// <summary>
        /// The Base-prefixed quantities are stored apart from FSNRptSelQty and FSNStockInSelQty,
        /// and nothing keeps them in step.
        /// </summary>
        private long fBaseSNQtyField;
        
        private long fBaseSNRptSelQtyField;
        
        private long fBaseSNStockInSelQtyField;

        public long FDetailID {
            get {
                return this.fDetailIDField;
            }
            set {
                this.fDetailIDField = value;
            }
        }
        
        public string FSerialNo {
            get {
                return this.fSerialNoField;
            }
            set {
                this.fSerialNoField = value;
            }
        }
        
        public NumberBase FSerialId {
            get {
                return this.fSerialIdField;
            }
            set {
                this.fSerialIdField = value;
            }
        }
        
        public long FSNRptSelQty {
            get {
                return this.fSNRptSelQtyField;
            }
            set {
                this.fSNRptSelQtyField = value;
            }
        }
        
        public long FSNStockInSelQty {
            get {
                return this.fSNStockInSelQtyField;
            }
            set {
                this.fSNStockInSelQtyField = value;
            }
        }
        
        public string FSerialNote {
            get {
                return this.fSerialNoteField;
            }
            set {
                this.fSerialNoteField = value;
            }
        }
        
        public long FBaseSNQty {
            get {
                return this.fBaseSNQtyField;
            }
            set {
                this.fBaseSNQtyField = value;
            }
        }
        
        public long FBaseSNRptSelQty {
            get {
                return this.fBaseSNRptSelQtyField;
            }
            set {
                this.fBaseSNRptSelQtyField = value;
            }
        }
        
        public long FBaseSNStockInSelQty {
            get {
                return this.fBaseSNStockInSelQtyField;
            }
            set {
                this.fBaseSNStockInSelQtyField = value;
            }
        }
    }
    
    /// <summary>
    /// BillType and the remaining classes to the end of the file add no members to NumberBase.
    /// </summary>
    [System.SerializableAttribute()]
    public class BillType : NumberBase {
    }
    
    [System.SerializableAttribute()]
    public class PrdOrgId : NumberBase {
    }
    
    /// <summary>
    /// WorkShopId and WorkGroupId are separate sibling types, and TreeEntity.FWorkShopID accepts
    /// only WorkGroupId.
    /// </summary>
    [System.SerializableAttribute()]
    public class WorkShopId : NumberBase {
    }
    
    [System.SerializableAttribute()]
    public class WorkGroupId : NumberBase {
    }
    
    [System.SerializableAttribute()]
    public class PlannerId : NumberBase {
    }
    
    [System.SerializableAttribute()]
    public class OwnerId : NumberBase {
    }
    
    [System.SerializableAttribute()]
    public class EnTrustOrgId : NumberBase {
    }
}
