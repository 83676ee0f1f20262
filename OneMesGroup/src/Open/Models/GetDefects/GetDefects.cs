/*
 * ListRequest carries a start and end time as strings and an array of station types; ListResponse
 * returns an array of Defects in list.
 */
using System;

namespace One.MesGroup.Open.Models.GetDefects
{
    #region ListDefectsByDateTime
    [Serializable()]
    public class ListRequest : RequestBase
    {
        public String StartTime { get; set; }
        public String EndTime { get; set; }
        public String[] StationType { get; set; }
    }

    [Serializable()]
    public class ListResponse : ResponseBase
    {
        public Open.Models.Defects[] list { get; set; }

    }
    #endregion
}
