/*
 * Holds one line of a miscellaneous shipment request: item, decimal quantity, bin, warehouse and
 * keeper, lot and work order, and an int flag for zero-cost issue. It also holds the benefiting
 * owner organization, department and organization, a project number and a memo.
 */
namespace One.MesGroup.Velvetor.Models.CreateMiscShipSV
{
    public class LineData
    {
        public string DocLineNo { set; get; }
        public string Item { set; get; }   //物料编码
        public decimal Qty { set; get; }//数量
        public string Bin { set; get; }    //库位编码
        public string wh { set; get; }   //仓库名称
        public string WhMan { set; get; } //仓库保管员名称
        public string LotNo { set; get; } //批号
        public string MoDocNo { set; get; }//工单号
        public int IsZeroCost { set; get; }//是否0元素发料
        public string BenefitOwnerOrg { set; get; }//收益货主组织
        public string BenefitDept { set; get; }//受益部门
        public string BenefitOrg { set; get; }//受益组织
        public string Project { set; get; }//工程号
        public string Memo { set; get; }//摘要
    }
}
