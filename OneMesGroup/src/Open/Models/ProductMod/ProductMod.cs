/*
 * Request and response shapes, grouped by region, for adding, deleting, getting and listing
 * products; Add and Get return one Product in info and List returns a Product array. GetRequest
 * spells the code productCode, while AddRequest and DeleteRequest use ProductCode.
 */
using System;
using System.Collections.Generic;

namespace One.MesGroup.Open.Models.ProductMod
{
    #region AddProduct
    [Serializable()]
    public class AddRequest : RequestBase
    {
        public String ProductCode { get; set; }
        /// <summary>
        /// Descriptions and FamilyCode start as empty strings, so unset values travel as "" rather
        /// than null.
        /// </summary>
        public string Descriptions { get; set; } = "";
        /// <summary>
        /// The Int16 fields hold -32768 to 32767; larger ids would need a wider type.
        /// </summary>
        public Int16 CrysTypeId { get; set; }
        public Int16 BusbarTypeId { get; set; }
        public Int32 CellQty { get; set; }
        public Int16 ModSpecId { get; set; }
        public String ModWeight { get; set; }
        public String FamilyCode { get; set; } = "";
        public String FgCode { get; set; }
        public String LastUpdateuser { get; set; }
        public Int16 ProcessType { get; set; }
        public Int16 FeatureCode { get; set; }
        public String SerialCodeRule { get; set; }
        public String PalletCodeRule { get; set; }
        /// <summary>
        /// Attrs is a list of ProductsAttrData and stays null unless assigned.
        /// </summary>
        public List<Open.Models.ProductsAttrData> Attrs { get; set; }
    }

    [Serializable()]
    public class AddResponse : ResponseBase
    {
        public Open.Models.Product info { get; set; }
    }
    #endregion

    #region DeleteProduct
    [Serializable()]
    public class DeleteRequest : RequestBase
    {
        public String ProductCode { get; set; }
    }

    public class DeleteResponse : ResponseBase
    {

    }
    #endregion

    #region GetProduct
    public class GetRequest : RequestBase
    {
        public String productCode { get; set; }
    }

    public class GetResponse : ResponseBase
    {
        public Open.Models.Product info { get; set; }
    }
    #endregion

    #region ListProduct
    [Serializable()]
    public class ListRequest : RequestBase
    {
        public String search { get; set; }
    }

    [Serializable()]
    public class ListResponse : ResponseBase
    {
        public Open.Models.Product[] list { get; set; }
    }
    #endregion
}
