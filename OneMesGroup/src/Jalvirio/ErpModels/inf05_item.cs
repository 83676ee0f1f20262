using System;

namespace One.MesGroup.Jalvirio.ErpModels
{
    /// <summary>
    /// 返回值
    /// </summary>
    [Serializable]
    public sealed class inf05_item
    {
        /// <summary>
        /// 来源物料
        /// </summary>
        public string itemcode1 { get; set; }
        /// <summary>
        /// 转换后物料
        /// </summary>
        public string itemcode2 { get; set; }
        /// <summary>
        /// 测试功率
        /// </summary>
        public int power { get; set; }
        /// <summary>
        /// CTM
        /// </summary>
        public string level { get; set; }
    }
}
