using System;

namespace One.MesGroup.Custom
{
    /// <summary>
    /// 其他方子托盘信息模型类
    /// </summary>
    [Serializable]
    public class SubBatchInfoFromOther
    {
        /// <summary>
        /// 主批次号
        /// </summary>
        public string BatchNumber { get; set; }

        /// <summary>
        /// 子批次号
        /// </summary>
        public string SubBatchNumber { get; set; }

        /// <summary>
        /// 物料编码
        /// </summary>
        public string MatCode { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal Count { get; set; }

        /// <summary>
        /// 供应商编号
        /// </summary>
        public string SupplierCode { get; set; }
    }
}
