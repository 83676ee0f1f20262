/*
 * Outsourced-material request shapes: AddListOfOutsourcedMaterials is a header with a list of
 * OutsourcedMaterialsDetail rows, and WmsResponse returns a list of headers. This WmsResponse is a
 * different type from the WmsResponse in the WmsDistributeAllocation namespace, so code using both
 * must qualify the name.
 */
using System.Collections.Generic;

namespace One.MesGroup.Open.Models.WmsOutsourceMaterials
{
    #region 请求模型
    class Request
    {

    }
    public class AddListOfOutsourcedMaterials
    {
        public string Profile { get; set; }
        public string BillNo { get; set; }
        public string OutsourceOrd { get; set; }
        public string OutsourceOrdId { get; set; }
        public string OutsourceInCode { get; set; }
        public string OutsourceLineInCode { get; set; }
        public string OutsourceOrdType { get; set; }
        public string OutsourceMaterialInCode { get; set; }
        public string ProductCode { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// Number, units and ChangeRate are strings, leaving numeric parsing to whoever reads them.
        /// </summary>
        public string Number { get; set; }
        public string UnitId { get; set; }
        public string AstUnitId { get; set; }
        public string ChangeRate { get; set; }
        public string Remark { get; set; }
        public string OutsourcePoOrd { get; set; }
        public string OutsourcePoOrdId { get; set; }

        /// <summary>
        /// The detail list is null unless assigned.
        /// </summary>
        public List<OutsourcedMaterialsDetail> OutsourcedMaterialsDetail { get; set; }

    }

    public class OutsourcedMaterialsDetail
    {
        public string LineId { get; set; }
        public string MaterialCode { get; set; }
        public string ShoudIssued { get; set; }
        public string UnitId { get; set; }
        public string AstUnitId { get; set; }
        public string ChangeRate { get; set; }
        /// <summary>
        /// Each row carries its own owner type and owner code.
        /// </summary>
        public string OwnerType { get; set; }
        public string OwnerCode { get; set; }
    }

    #endregion

    #region 响应模型
    class Response
    {

    }
    public class WmsResponse : ResponseBase
    {
        public List<AddListOfOutsourcedMaterials> AddListOfOutsourcedMaterials { get; set; }
    }
    #endregion
}
