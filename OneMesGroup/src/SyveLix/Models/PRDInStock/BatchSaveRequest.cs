/*
 * Data-only shapes for a bill query, whose form id defaults to "PRD_INSTOCK", and for a batch save
 * made of models with nested entries and auxiliary properties.
 */
using System;

namespace One.MesGroup.SyveLix.Models.PRDInStock
{
    [Serializable]
    public class BillQueryRequest
    {
        public string FilterString { get; set; }

        /// <summary>
        /// Preset so that a new request targets "PRD_INSTOCK" unless reassigned.
        /// </summary>
        public string FormId { get; set; } = "PRD_INSTOCK";

        public string FieldKeys { get; set; }
    }

    [Serializable]
    public class BillQueryResponse
    {

    }
    [Serializable]
    public class BatchSaveRequest
    {
        /// <summary>
        /// Defaults to true, while IsDeleteEntry defaults to false.
        /// </summary>
        public bool IsAutoSubmitAndAudit { get; set; } = true;
        public bool IsDeleteEntry { get; set; }
        public string[] Model { get; set; }

    }
    /// <summary>
    /// This attribute applies to Model across the blank line. Entity and AuxPropId below carry no
    /// Serializable attribute.
    /// </summary>
    [Serializable]

    public class Model
    {
        public string FId { get; set; }
        public string FDate { get; set; }

        public Entity[] FEntity { get; set; }

    }
    public class Entity
    {
        public string FEntryID { get; set; }

        public AuxPropId FAuxPropId { get; set; }

        public string FRealQty { get; set; }

        public ERPNumberBase FLot { get; set; }

        public ERPNumberBase FStockId { get; set; }
                
    }
    public class AuxPropId
    {
        public ERPNumberBase FAUXPROPID__FF100001 { get; set; }

        public ERPNumberBase FAUXPROPID__FF100002 { get; set; }

        public string FAUXPROPID__FF100003 { get; set; }

        public string FAUXPROPID__FF100004 { get; set; }

    }

    /// <summary>
    /// Adds no members to ERPCommonEntity.
    /// </summary>
    [Serializable]
    public class BatchSaveResponse : ERPCommonEntity
    {

    }
}
