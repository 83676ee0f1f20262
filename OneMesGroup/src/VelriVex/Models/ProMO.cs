/*
 * Data-only models for one production order as a remote service returns it. MoViewResponse pairs a
 * ResponseStatus with a MoView result. MoView holds the order header plus arrays of TreeEntity and
 * ScheduledEntity rows, and each TreeEntity may carry SerialSubEntity rows. None of these types
 * has logic or constructors, so reference members stay null and numeric or bool members stay zero
 * or false until a caller or serializer assigns them. Most reference members are empty subclasses
 * of NumberBase or UserBase, so they share one inherited shape while each field keeps its own
 * type.
 */
namespace One.MesGroup.VelriVex.Models {

    /// <summary>
    /// Order header. A serializer that works by property name takes each name, with its casing, as
    /// the key, so renaming a property changes what is read or written.
    /// </summary>
    [System.Serializable]
	public class MoView {

        /// <summary>
        /// ID
        /// </summary>
        public string ID { get; set; }
        public string BillNo { get; set; }
        public BillType BillType { get; set; }
        /// <summary>
        /// Kept as a string, so this model does no date parsing or time zone handling, and the
        /// format is whatever text was assigned.
        /// </summary>
        public string Date { get; set; }
        public PrdOrgId PrdOrgId { get; set; }
        public WorkShopId WorkShopID { get; set; }
        public WorkGroupId WorkGroupId { get; set; }
        public PlannerId PlannerID { get; set; }
        public string OwnerTypeId { get; set; }
        /// <summary>
        /// IsRework and the other bool flags default to false, so an unset flag and an explicit
        /// false look the same.
        /// </summary>
        public bool IsRework { get; set; }
        public string BusinessType { get; set; }
        public OwnerId OwnerId { get; set; }
        public bool Trustteed { get; set; }
        public string Description { get; set; }
        public bool IsEntrust { get; set; }
        public EnTrustOrgId EnTrustOrgId { get; set; }
        public string PPBOMType { get; set; }
        public bool IssueMtrl { get; set; }
        public bool IsQCMO { get; set; }
        public string ScanBox { get; set; }
        /// <summary>
        /// These row arrays stay null rather than empty when nothing is assigned, so code that
        /// walks TreeEntity or ScheduledEntity has to handle null as well as zero length.
        /// </summary>
        public TreeEntity[] TreeEntity { get; set; }
        public ScheduledEntity[] ScheduledEntity { get; set; }
    }


    /// <summary>
    /// Result stays null unless it is assigned, so a reader has to handle a response that carries
    /// no order.
    /// </summary>
    [System.Serializable]
    public class MoViewResponse {
        public ResponseStatus ResponseStatus { get; set; }
        public MoView Result { get; set; }
    }

    /// <summary>
    /// Every figure in this row is a long, so each holds whole numbers only. TreeEntity keeps its
    /// quantities as double, and a value with a fractional part cannot be carried here.
    /// </summary>
    [System.Serializable]
    public class ScheduledEntity {
        public long FEntryID { get; set; }
        public long FDIssueQty { get; set; }
        public long FMatchQty1 { get; set; }
        public long FDIFFERQTY { get; set; }
        public long FFINISHEDQTY { get; set; }
        public long FMatchQty2 { get; set; }
        public long FBASEDIFFERQTY { get; set; }
        public long FBASEFINISHEDQTY { get; set; }
        public long FBaseDIssueQty { get; set; }
        public long FBaseMatchQty1 { get; set; }
        public long FBaseMatchQty2 { get; set; }
    }


    /// <summary>
    /// One output line of the order: material, units, planned dates, quantities in paired plain and
    /// Base forms, status strings and user references, with its serial numbers in SerialSubEntity.
    /// </summary>
    [System.Serializable]
    public class TreeEntity {
        public long Id { get; set; }
        public string ProductType { get; set; }
        public MaterialId MaterialId { get; set; }
        public WorkGroupId WorkShopID { get; set; }
        public UnitId UnitId { get; set; }
        /// <summary>
        /// Qty, YieldQty and the other quantities are double, so fractional amounts survive. Values
        /// computed from them can differ by rounding, so compare them with a tolerance rather than
        /// for exact equality.
        /// </summary>
        public double Qty { get; set; }
        public double YieldQty { get; set; }
        /// <summary>
        /// Plan and schedule times are strings, like MoView.Date. Sorting them as text matches time
        /// order only if every value uses the same fixed-width format.
        /// </summary>
        public string PlanStartDate { get; set; }
        public string PlanFinishDate { get; set; }
        public RequestOrgId RequestOrgId { get; set; }
        public BomId BomId { get; set; }
        public bool ISBACKFLUSH { get; set; }
        public FLot Lot { get; set; }
        public StockInOrgId StockInOrgId { get; set; }
        public double BaseYieldQty { get; set; }
        public string ReqType { get; set; }
        /// <summary>
        /// Priority, Group, RowExpandType and the other counters are long and default to 0, which
        /// cannot be told apart from an explicit zero.
        /// </summary>
        public long Priority { get; set; }
        public string SrcBillType { get; set; }
        public double STOCKREADY { get; set; }
        public double BaseStockReady { get; set; }
        public double BaseRepairQty { get; set; }
        public double RepairQty { get; set; }
        public double BaseStockInScrapSelQty { get; set; }
        public double StockInScrapSelQty { get; set; }
        public double BaseStockInScrapQty { get; set; }
        public double StockInScrapQty { get; set; }
        public double BaseRptFinishQty { get; set; }
        public double RptFinishQty { get; set; }
        public string MTONo { get; set; }
        public double StockInFailSelAuxQty { get; set; }
        public double StockInUlRatio { get; set; }
        /// <summary>
        /// AuxPropId and StockLocId are typed object, so they hold whatever value was assigned or
        /// deserialized, with no fixed shape. Callers must inspect the runtime type before reading
        /// into them.
        /// </summary>
        public object AuxPropId { get; set; }
        public string InStockOwnerTypeId { get; set; }
        public double BaseStockInLimitH { get; set; }
        public InStockOwnerId InStockOwnerId { get; set; }
        public string SrcBillNo { get; set; }
        public string InStockType { get; set; }
        public double StockInLlRatio { get; set; }
        public bool CheckProduct { get; set; }
        public string OutPutOptQueue { get; set; }
        public double BaseStockInLimitL { get; set; }
        public double BaseUnitQty { get; set; }
        public double RepQuaSelAuxQty { get; set; }
        public double RepQuaAuxQty { get; set; }
        public double RepFailSelAuxQty { get; set; }
        public string Remarks { get; set; }
        public string NOTECOBY { get; set; }
        public RoutingId RoutingId { get; set; }
        public double RepFailAuxQty { get; set; }
        public double StockInQuaAuxQty { get; set; }
        public double StockInQuaSelAuxQty { get; set; }
        public double StockInReMadeSelQty { get; set; }
        public double StockInFailAuxQty { get; set; }
        public double StockInQuaSelQty { get; set; }
        public double StockInQuaQty { get; set; }
        public BaseUnitId BaseUnitId { get; set; }
        public double StockInFailSelQty { get; set; }
        public StockId StockId { get; set; }
        public double StockInFailQty { get; set; }
        public double RepQuaSelQty { get; set; }
        public object StockLocId { get; set; }
        public double RepQuaQty { get; set; }
        public double StockInLimitH { get; set; }
        public double RepFailSelQty { get; set; }
        public double RepFailQty { get; set; }
        public double StockInLimitL { get; set; }
        public long OperId { get; set; }
        public ProcessId ProcessId { get; set; }
        public double CostRate { get; set; }
        public string CreateType { get; set; }
        public double YieldRate { get; set; }
        public long Group { get; set; }
        public double NoStockInQty { get; set; }
        /// <summary>
        /// ParentRowId and RowId are plain strings. Nothing here checks that a parent id names
        /// another row, so any tree built from them depends on the data alone.
        /// </summary>
        public string ParentRowId { get; set; }
        public long RowExpandType { get; set; }
        public double BaseNoStockInQty { get; set; }
        public string RowId { get; set; }
        public REMWorkShopId REMWorkShopId { get; set; }
        public long ScheduleSeq { get; set; }
        public string CloseType { get; set; }
        public string ScheduleStartTime { get; set; }
        public ForceCloserId ForceCloserId { get; set; }
        public string ScheduleFinishTime { get; set; }
        public SNUnitID SNUnitID { get; set; }
        public double SNQty { get; set; }
        public long ScheduleProcSplit { get; set; }
        public double ReStkQuaQty { get; set; }
        public double BaseReStkQuaQty { get; set; }
        public double ReStkFailQty { get; set; }
        public double BaseReStkFailQty { get; set; }
        public double ReStkScrapQty { get; set; }
        public double BaseReStkScrapQty { get; set; }
        public double ReStkReMadeQty { get; set; }
        public double StockInReMadeQty { get; set; }
        public double BaseReStkReMadeQty { get; set; }
        public string ScheduleStatus { get; set; }
        public string PickMtrlStatus { get; set; }
        public long ISNEWLC { get; set; }
        public string SrcSplitBillNo { get; set; }
        public long SrcSplitSeq { get; set; }
        public long SrcSplitEntryId { get; set; }
        public long SrcSplitId { get; set; }
        public long SRCBOMENTRYID { get; set; }
        public bool MOChangeFlag { get; set; }
        public double BaseStockInReMadeSelQty { get; set; }
        public string CloseReason { get; set; }
        public bool IsFirstInspect { get; set; }
        public string FirstInspectStatus { get; set; }
        public ConfirmId ConfirmId { get; set; }
        public ReleaseId ReleaseId { get; set; }
        public StartID StartID { get; set; }
        public FinishId FinishId { get; set; }
        public double BaseSampleDamageQty { get; set; }
        public double SampleDamageQty { get; set; }
        public bool ISENABLESCHEDULE { get; set; }
        public string PathEntryId { get; set; }
        public long PPBOMENTRYID { get; set; }
        public long BOMENTRYID { get; set; }
        public bool ISMRPCAL { get; set; }
        public string SrcFormID { get; set; }
        public bool IsMRP { get; set; }
        public string FirstQCControlType { get; set; }
        public bool IsGenerateOrder { get; set; }
        /// <summary>
        /// Serial rows for this line. The array is null when none were assigned, as with the arrays
        /// on MoView.
        /// </summary>
        public SerialSubEntity[] SerialSubEntity { get; set; }
    }

    /// <summary>
    /// Empty subclasses that add no members and take their whole content from NumberBase, so a
    /// change to NumberBase changes every one of them at once.
    /// </summary>
    [System.Serializable]
    public class MaterialId : NumberBase { }
    [System.Serializable]
    public class UnitId : NumberBase { }
    [System.Serializable]
    public class RequestOrgId : NumberBase { }
    [System.Serializable]
    public class BomId : NumberBase { }
    [System.Serializable]
    public class FLot : NumberBase { }
    [System.Serializable]
    public class StockInOrgId : NumberBase { }
    [System.Serializable]
    public class InStockOwnerId : NumberBase { }
    [System.Serializable]
    public class RoutingId : NumberBase { }
    [System.Serializable]
    public class BaseUnitId : NumberBase { }
    [System.Serializable]
    public class StockId : NumberBase { }
    [System.Serializable]
    public class ProcessId : NumberBase { }
    [System.Serializable]
    public class REMWorkShopId : NumberBase { }

    /// <summary>
    /// ForceCloserId, ConfirmId, ReleaseId, StartID and FinishId derive from UserBase rather than
    /// NumberBase, so they share its shape. SNUnitID, declared among them, is a NumberBase like the
    /// rest.
    /// </summary>
    [System.Serializable]
    public class ForceCloserId : UserBase { }
    [System.Serializable]
    public class SNUnitID : NumberBase { }
    [System.Serializable]
    public class ConfirmId : UserBase { }
    [System.Serializable]
    public class ReleaseId : UserBase { }
    [System.Serializable]
    public class StartID : UserBase { }
    [System.Serializable]
    public class FinishId : UserBase { }

    /// <summary>
    /// One serial number entry of a TreeEntity line. SerialNo holds the text, while SerialId uses
    /// NumberBase directly rather than a named subclass.
    /// </summary>
    [System.Serializable]
    public class SerialSubEntity {
        public long DetailID { get; set; }
        public string SerialNo { get; set; }
        public NumberBase SerialId { get; set; }
        public double SNRptSelQty { get; set; }
        public double SNStockInSelQty { get; set; }
        public string SerialNote { get; set; }
        public double BaseSNQty { get; set; }
        public double BaseSNRptSelQty { get; set; }
        public double BaseSNStockInSelQty { get; set; }
    }

    /// <summary>
    /// The header's reference types follow the same pattern: empty NumberBase subclasses, one for
    /// each MoView field.
    /// </summary>
    [System.Serializable]
    public class BillType : NumberBase { }
    [System.Serializable]
    public class PrdOrgId : NumberBase { }
    [System.Serializable]
    public class WorkShopId : NumberBase { }
    [System.Serializable]
    public class WorkGroupId : NumberBase { }
    [System.Serializable]
    public class PlannerId : NumberBase { }
    [System.Serializable]
    public class OwnerId : NumberBase { }
    [System.Serializable]
    public class EnTrustOrgId : NumberBase { }
}
