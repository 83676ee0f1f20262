using Apewer.Source;
using One.Wms.model;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>
    /// Qty, ReceiveNum and FormerReceiveNum are all rounded to 6 decimals when set, so comparisons
    /// between them use the rounded values.
    /// </summary>
    [Table(AllProperties = true)]
    public class PDAReturnStockModel
    {
        /// <summary>
        /// 批次ID
        /// </summary>
        public string BatchId { get; set; }

        /// <summary>
        /// 批次号
        /// </summary>
        public string BatchNo { get; set; }

        /// <summary>
        /// 子批次ID
        /// </summary>
        public string SubId { get; set; }

        /// <summary>
        /// 子批次号
        /// </summary>
        public string SubNumber { get; set; }

        /// <summary>
        /// 是否合格
        /// </summary>
        public int IsValid { get; set; }

        /// <summary>
        /// 物料ID
        /// </summary>
        public string MaterialCode { get; set; }

        /// <summary>
        /// 物料名称
        /// </summary>
        public string MaterialDesc { get; set; }

        /// <summary>
        /// 物料类别ID
        /// </summary>
        public string MaterialTypeId { get; set; }

        /// <summary>
        /// 物料类别Code
        /// </summary>
        public string MaterialTypeCode { get; set; }

        /// <summary>
        /// 物料类别名称
        /// </summary>
        public string MaterialTypeName { get; set;}

        /// <summary>
        /// Backing field for Qty. It holds only values that have passed through the rounding
        /// setter.
        /// </summary>
        private double _Qty;

        /// <summary>
        /// 库存数量
        /// </summary>
        public double Qty
        {
            get { return _Qty; }
            set { _Qty = value.Round(6); }
        }

        /// <summary>
        /// 计量单位
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// 供应商ID
        /// </summary>
        public string SupplierId { get; set; }

        /// <summary>
        /// 供应商ID
        /// </summary>
        public string AgentSupplierId { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string SupplierName { get; set; }

        /// <summary>
        /// 库存ID
        /// </summary>
        public string StockId { get; set; }

        /// <summary>
        /// 库存名称
        /// </summary>
        public string StockName { get; set; }

        /// <summary>
        /// 库存库位ID
        /// </summary>
        public string LocationId { get; set; }

        /// <summary>
        /// 库存库位名称
        /// </summary>
        public string StockLocName { get; set; }

        /// <summary>
        /// 可退数量
        /// </summary>
        public double ReceiveNum { get 
            {
                return _ReceiveNum; 
            } 
            set { _ReceiveNum = value.Round(6); }
        }

        private double _ReceiveNum;

        /// <summary>
        /// 原可退库存量 
        /// </summary>
        public double FormerReceiveNum
        {
            get
            {
                return _FReceiveNum;
            }
            set { _FReceiveNum = value.Round(6); }
        }

        private double _FReceiveNum;

        /// <summary>
        /// 供应商批次号
        /// </summary>
        public string SupplierBatchNumber { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string Specification { get; set; }

        /// <summary>
        /// 收货时间
        /// </summary>
        public string ReceiveTime { get; set; }

        /// <summary>
        /// 批次状态
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 子批次详情
        /// </summary>
        public List<RMaterialSubBatchInfo> SubBatchList { get; set; }

        /// <summary>
        /// 物料检测项目
        /// </summary>
        public List<RCheckRulesList> rlist { get; set; }

    }
}
