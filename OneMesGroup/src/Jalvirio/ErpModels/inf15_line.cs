using System;

namespace One.MesGroup.Jalvirio.ErpModels
{
    /// <summary>
    /// 明细
    /// </summary>
    [Serializable]
    public sealed class inf15_line
    {
        /// <summary>
        /// ID
        /// </summary>
        public int lineId { get; set; }
        /// <summary>
        /// 物流单号
        /// </summary>
        public string shippingnotelist { get; set; }
        /// <summary>
        /// 销售单号
        /// </summary>
        public string soId { get; set; }
        /// <summary>
        /// 物料件号
        /// </summary>
        public string lineitemId { get; set; }
        /// <summary>
        /// 库存单位
        /// </summary>
        public string lineUnits { get; set; }
        /// <summary>
        /// 应发数量
        /// </summary>
        public int lineQuantity { get; set; }
        /// <summary>
        /// 子批明细
        /// </summary>
        public inf15_detail[] Inventorydetail { get; set; }
    }
}
