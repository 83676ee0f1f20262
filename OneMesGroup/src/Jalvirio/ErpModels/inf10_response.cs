using System;

namespace One.MesGroup.Jalvirio.ErpModels
{
    /// <summary>
    /// 库存调拨返回
    /// </summary>
    [Serializable]
    public sealed class inf10_response
    {
        /// <summary>
        /// 返回码
        /// </summary>
        public int code { get; set; }

        /// <summary>
        /// 返回信息
        /// </summary>
        public string message { get; set; }

        /// <summary>
        /// 交易号
        /// </summary>
        public string trainId { get; set; }

        /// <summary>
        /// 外部请求ID
        /// </summary>
        public string externalId { get; set; }
    }
}
