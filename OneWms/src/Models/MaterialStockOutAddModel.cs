namespace One.Wms.Models
{
    /// <summary>
    /// Input for one stock-out line. Ids are integers, while batch and sub-batch numbers are
    /// strings.
    /// </summary>
    public class MaterialStockOutAddModel
    {
        /// <summary>
        /// 工单号
        /// </summary>
        public string workorder { get; set; }
        /// <summary>
        /// 物料编码
        /// </summary>
        public string productcode { get; set; }
        /// <summary>
        /// 批次号
        /// </summary>
        public string batchnumber { get; set; }

        /// <summary>
        /// 子批次号
        /// </summary>
        public string subbatchnumber { get; set; }

        /// <summary>
        /// 出库数量
        /// </summary>
        public double outqty { get; set; }

        /// <summary>
        /// 出库类型 2成品出库 
        /// </summary>
        public int type { get; set; }

        /// <summary>
        /// 仓库Id
        /// </summary>
        public int stockid { get; set; }

        /// <summary>
        /// 仓库名
        /// </summary>
        public string stockname { get; set; }

        /// <summary>
        /// 领料区域
        /// </summary>
        public string areacode { get; set; }

        /// <summary>
        /// 用料线别仓库名称
        /// </summary>
        public string linestockname { get; set; }

        /// <summary>
        /// 用料线别仓库Id
        /// </summary>
        public int linestockid { get; set; }
    }
}
