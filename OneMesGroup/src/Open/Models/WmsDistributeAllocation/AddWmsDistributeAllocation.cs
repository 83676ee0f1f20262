/*
 * Allocation request shapes: AddWmsDistributeAllocation is a header with a list of
 * WmsDistributeAllocationDetail rows, and each row carries a list of
 * RDistributeAllocationPackageNo from One.Wms. Both header and rows carry callout and callin owner
 * types, and rows also carry org, stock, owner code and inventory status for each side.
 * WmsResponse returns a list of the header type, and WmsDistributeAllocationDetailBatch pairs a
 * sub-batch number with a double quantity.
 */
using One.Wms;
using System.Collections.Generic;

namespace One.MesGroup.Open.Models.WmsDistributeAllocation
{
    #region 请求模型
    class Request
    {

    }
    public class AddWmsDistributeAllocation
    {
        public string Profile { get; set; }
        public string BillInCode { get; set; }
        public string AllotType { get; set; }
        public string BillNo { get; set; }
        public string ApplyDate { get; set; }
        public string ApplyOrg { get; set; }
        public string CalloutOwnerType { get; set; }
        public string CallinOwnerType { get; set; }
        public string Status { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// TypeOfGoods defaults to the string "0", so a header that never sets it still sends that
        /// value.
        /// </summary>
        public string TypeOfGoods { get; set; } = "0";
        public string Remark { get; set; }

        public List<WmsDistributeAllocationDetail> WmsDistributeAllocationDetail { get; set; }
    }

    public class WmsDistributeAllocationDetail
    {
        public string LineId { get; set; }
        public string MaterialCode { get; set; }
        public string FinalGrade { get; set; }
        public string Color { get; set; }
        public string Efficient { get; set; }
        public string PowerGrade { get; set; }
        public string CurrentGrade { get; set; }
        public string UnitId { get; set; }
        public string AstUnitId { get; set; }
        public string ChangeRate { get; set; }
        /// <summary>
        /// Quantities, rates, dates and valid days are strings, so parsing and formatting are left
        /// to the sender and receiver.
        /// </summary>
        public string ApplyNumber { get; set; }
        public string BatchNo { get; set; }
        public string ProductionTime { get; set; }
        public string ValidDays { get; set; }
        public string CalloutOrg { get; set; }
        public string CalloutStock { get; set; }
        public string CalloutOwnerType { get; set; }
        public string CalloutOwnerCode { get; set; }
        public string CalloutInventoryStatus { get; set; }
        public string CallinOrg { get; set; }
        public string CallinStock { get; set; }
        public string CallinOwnerType { get; set; }
        public string CallinOwnerCode { get; set; }
        public string CallinInventoryStatus { get; set; }
        public string Remark { get; set; }
        public string SupplierId { get; set; }
        public string AgentSupplierId { get; set; }


        /// <summary>
        /// The list is null unless assigned.
        /// </summary>
        public List<RDistributeAllocationPackageNo> RDistributeAllocationPackageNo  { get; set; }
    }

    public class WmsDistributeAllocationDetailBatch
    {
        public string SubBatchNo { get; set; }
        /// <summary>
        /// SubNumber is the only double here; every other quantity in these shapes is a string.
        /// </summary>
        public double SubNumber { get; set; }
    }
    #endregion


    #region 响应模型
    class Response
    {

    }
    public class WmsResponse : ResponseBase 
    {
        public List<AddWmsDistributeAllocation> AddWmsDistributeAllocation { get; set; }
        
    }
    #endregion
}
