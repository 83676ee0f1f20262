using System;

namespace One.MesGroup.Jalvirio.ErpModels
{
    /// <summary>
    /// 调拨明细
    /// </summary>
    [Serializable]
    public sealed class inf10_line
    {
        /// <summary>
        /// ID
        /// </summary>
        public string lineId { get; set; }

        /// <summary>
        /// 物料件号
        /// </summary>
        public string lineitemId { get; set; }

        /// <summary>
        /// 库存单位
        /// </summary>
        public string lineUnits { get; set; }

        /// <summary>
        /// 调拨数量
        /// </summary>
        public double lineQuantity { get; set; }

        /// <summary>
        /// 子批明细
        /// </summary>
        public inf10_invdet[] Inventorydetail { get; set; }
    }
}
