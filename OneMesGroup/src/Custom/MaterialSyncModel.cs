using System;

namespace One.MesGroup.Custom
{
    /// <summary>
    /// 物料信息同步模型类
    /// </summary>
    [Serializable]
    public class MaterialSyncModel
    {
        /// <summary>
        /// 物料编号
        /// </summary>
        public string MatCode { get; set; }  

        /// <summary>
        /// 物料名称
        /// </summary>
        public string MatDesc { get; set; }  

        /// <summary>
        /// 单位
        /// </summary>
        public string Unit { get; set; }  
    }
}
