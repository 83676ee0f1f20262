using System;

namespace One.MesGroup.Jalvirio.ErpModels
{
    /// <summary>
    /// Reply to inf15; trainId and externalId tie the result back to the request.
    /// </summary>
    [Serializable]
    public sealed class inf15_response
    {
        public int code { get; set; }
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
