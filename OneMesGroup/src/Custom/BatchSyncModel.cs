using System;

namespace One.MesGroup.Custom
{
    /// <summary>
    /// 批次信息同步模型类
    /// </summary>
    [Serializable]
    public class BatchSyncModel
    {
        /// <summary>
        /// 镜像物料编号
        /// </summary>
        public string MatCode { get; set; }
        /// <summary>
        /// 主批次号
        /// </summary>
        public string BatchNumber { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal Count { get; set; }
    }
}
