/*
 * Declares a slim delivery option result that carries only Key and OrderNo, plus a fuller variant
 * that adds an OEM flag, a serial number, the delivery type and the creation time.
 */
namespace One.Wms.WhDelivery
{
    /// <summary>
    /// This is also the base of WhDeliveryInfoRes, so every delivery info response carries these
    /// two fields.
    /// </summary>
    [System.Serializable]
    public class WhDeliveryOptionRes
    {
        public string Key { get; set; }

        public string OrderNo { get; set; }
    }

    [System.Serializable]
    public class FullWhDelveryOptionRes : WhDeliveryOptionRes
    {
        /// <summary>
        /// OA导入-NO    自制-YES
        /// </summary>
        public string IsOEM { get; set; }

        /// <summary>
        /// 流水号
        /// </summary>
        public long SerialNum { get; set; }

        /// <summary>
        /// 发货出库类型（OA单据类型）
        /// </summary>
        public string DeliveryType { get; set; }
        
        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreateTime { get; set; }
    }
}
