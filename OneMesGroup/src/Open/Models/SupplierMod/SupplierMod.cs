/*
 * Request and response shapes, grouped by region, for adding, deleting, getting and listing
 * suppliers, keyed by SupplierCode except ListRequest, which takes a search string. Add and Get
 * return one Supplier in info, List returns an array, and Delete returns only what ResponseBase
 * holds.
 */
using System;

namespace One.MesGroup.Open.Models.SupplierMod
{
    #region AddSupplier
    [Serializable()]
    public class AddRequest : RequestBase
    {
        public String SupplierCode { get; set; }
        /// <summary>
        /// Descriptions has no default, so it is null unless set.
        /// </summary>
        public String Descriptions { get; set; }
    }

    [Serializable()]
    public class AddResponse : ResponseBase
    {
        public Supplier info { get; set; }
    }
    #endregion

    #region DeleteSupplier
    [Serializable()]
    public class DeleteRequest : RequestBase
    {
        public String SupplierCode { get; set; }
    }

    public class DeleteResponse : ResponseBase
    {

    }
    #endregion

    #region GetSupplier
    public class GetRequest : RequestBase
    {
        public String SupplierCode { get; set; }
    }

    public class GetResponse : ResponseBase
    {
        public Supplier info { get; set; }
    }
    #endregion

    #region ListSupplier
    [Serializable()]
    public class ListRequest : RequestBase
    {
        public String search { get; set; }
    }

    [Serializable()]
    public class ListResponse : ResponseBase
    {
        public Supplier[] list { get; set; }
    }
    #endregion

}
