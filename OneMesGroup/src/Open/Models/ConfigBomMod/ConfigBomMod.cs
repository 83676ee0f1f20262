/*
 * Request and response pairs for five BOM operations of the open interface: listing BOMs by search
 * text, getting one BOM by BomId, getting a work order's BOM lines, adding BOM lines to a work
 * order under a profile, and deleting by work order, product code and material code. Each pair
 * derives from RequestBase and ResponseBase, and the add and delete responses add nothing to their
 * base.
 */
using System;
using System.Collections.Generic;

namespace One.MesGroup.Open.Models.ConfigBomMod
{
    #region ListConfigBom
    /// <summary>
    /// Only the list request and response are marked Serializable.
    /// </summary>
    [Serializable()]
    public class ListRequest : RequestBase
    {
        public String search { get; set; }
    }

    [Serializable()]
    public class ListResponse : ResponseBase
    {
        public Open.Models.ConfigBom[] list { get; set; }
    }
    #endregion

    #region GetConfigBom
    public class GetRequest : RequestBase
    {
        public String BomId { get; set; }
    }

    public class GetResponse : ResponseBase
    {
        public Open.Models.ConfigBom info { get; set; }
    }
    #endregion

    #region GetWorkorderBom
    public class GetMfgRequest : RequestBase
    {
        public String workorder { get; set; }
    }

    public class GetMfgResponse : ResponseBase
    {
        public Open.Models.ConfigBomMfg[] list { get; set; }
    }
    #endregion

    #region AddWorkorderBom
    public class AddMfgRequest : RequestBase
    {
        public String Workorder { get; set; }
        public String Profile { get; set; }
        public List<Open.Models.ConfigBomMfg> bom { get; set; }
    }

    public class AddMfgResponse : ResponseBase
    {

    }
    #endregion

    #region DeleteBomMfg
    public class DeleteMfgRequest : RequestBase
    {
        public String Workorder { get; set; }
        public String ProductCode { get; set; }
        public String MaterialCode { get; set; }
    }

    public class DeleteMfgResponse : ResponseBase
    {

    }
    #endregion
}
