using System;

namespace One.MesGroup.Custom
{
    /// <summary>
    /// 供应商信息同步模型类
    /// </summary>
    [Serializable]
    public class SupplierSyncModel
    {
        /// <summary>
        /// 供应商编号
        /// </summary>
        public string SupplierCode { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string SupplierDesc { get; set; }
    }
}
