/*
 * Two request and response pairs, one listing DfFamilys and one listing DfSource; each request
 * carries only a search string and each response returns an array in list.
 */
using System;
using One;

namespace One.MesGroup.Open.Models.SelectMod
{
    #region ListFamilys
    [Serializable()]
    public class ListFamilysRequest : RequestBase
    {
        public String search { get; set; }
    }

    [Serializable()]
    public class ListFamilysResponse : ResponseBase
    {
        public Open.Models.DfFamilys[] list { get; set; }
    }
    #endregion

    #region ListSource
    [Serializable()]
    public class ListSourceRequest : RequestBase
    {
        public String search { get; set; }
    }

    [Serializable()]
    public class ListSourceResponse : ResponseBase
    {
        public Open.Models.DfSource[] list { get; set; }
    }
    #endregion
}
