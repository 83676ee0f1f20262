/*
 * Request and response shapes, grouped by region, for adding, deleting, getting and listing
 * materials, plus listing material types. Add and Get return one Material in info, List returns an
 * array of Material, and ListType returns an array of MaterialType. The code property is spelled
 * MaterialCode in AddRequest and DeleteRequest but materialCode in GetRequest, so callers must use
 * the exact casing of the class they fill.
 */
using System;
using System.Collections.Generic;


namespace One.MesGroup.Open.Models.MaterialMod
{
    #region AddCell
    [Serializable()]
    public class AddRequest : RequestBase
    {
        public String MaterialCode { get; set; }
        public String materialTypeCode { get; set; }
        /// <summary>
        /// materialName starts as an empty string, so a request that never sets it carries ""
        /// rather than null.
        /// </summary>
        public String materialName { get; set; } = "";
        public String descriptions { get; set; }
        /// <summary>
        /// Flag is Int16, so its values must fit -32768 to 32767.
        /// </summary>
        public Int16 Flag { get; set; }
        public String spec { get; set; }
        public String model { get; set; }
        public String erpTypeCode { get; set; }
        public String unitId { get; set; }
        public String astUnitId { get; set; }
        public String changeRate { get; set; }
        public String isNeedCheck { get; set; }
        /// <summary>
        /// validDay and the cell fields are Int32 and default to 0 when not set, while changeRate
        /// and isNeedCheck are strings.
        /// </summary>
        public Int32 validDay { get; set; }
        public String validType { get; set; }
        public Int32 cellGrade { get; set; }
        public Int32 cellColor { get; set; }
        public Int32 cellEff { get; set; }
        public Int32 cellUop { get; set; }
        public Int32 currentGrade { get; set; }
        public Int32 isBatchManage { get; set; }
        /// <summary>
        /// Attrs is a List of MaterialAttrValue and stays null unless the caller assigns it.
        /// </summary>
        public List<Open.Models.MaterialAttrValue> Attrs { get; set; }
    }

    [Serializable()]
    public class AddResponse : ResponseBase
    {
        public Open.Models.Material info { get; set; }
    }
    #endregion

    #region DeleteCell
    [Serializable()]
    public class DeleteRequest : RequestBase
    {
        public String MaterialCode { get; set; }
    }

    public class DeleteResponse : ResponseBase
    {

    }
    #endregion

    #region GetCell
    public class GetRequest : RequestBase
    {
        public String materialCode { get; set; }
    }

    public class GetResponse : ResponseBase
    {
        public Open.Models.Material info { get; set; }
    }
    #endregion

    #region ListCell
    [Serializable()]
    public class ListRequest : RequestBase
    {
        public String search { get; set; }
        /// <summary>
        /// ='cell' or type is null,电池片;.
                /// ='modu',组件,
                /// 其他直接赋值，例如原材料是raw.
        /// 不传,则全部类型.
        /// </summary>
        public String type { get; set; }
    }

    [Serializable()]
    public class ListResponse : ResponseBase
    {
        public Open.Models.Material[] list { get; set; }
    }
    #endregion

    #region ListCellType
    [Serializable()]
    public class ListTypeRequest : RequestBase
    {
    }

    [Serializable()]
    public class ListTypeResponse : ResponseBase
    {
        public Open.Models.MaterialType[] list { get; set; }
    }
    #endregion
}
