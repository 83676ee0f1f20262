using System;

namespace One.MesGroup.Jalvirio.ErpModels
{
    /// <summary>
    /// 子批明细
    /// </summary>
    [Serializable]
    public class inf10_invdet
    {
        /// <summary>
        /// 子批ID
        /// </summary>
        public string invdetLineid { get; set; }

        /// <summary>
        /// 子批号子批号
        /// </summary>
        public string invdetNumber { get; set; }

        /// <summary>
        /// 到期日
        /// </summary>
        public string invdetExpDate { get; set; }

        /// <summary>
        /// 子批数量
        /// </summary>
        public double invdetQuantity { get; set; }

        /// <summary>
        /// 库位
        /// </summary>
        public string invdetBin { get; set; }
    }
}
