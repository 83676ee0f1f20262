/*
 * Reply to an inf11 request with a code, an error message, a transaction id and the echoed
 * external id.
 */
using System;

namespace One.MesGroup.Jalvirio.ErpModels
{
    [Serializable]
    public sealed class inf11_response
    {
        public int code { get; set; }
        public string errorMsg { get; set; }
        public string trainId { get; set; }
        /// <summary>
        /// 外部请求ID
        /// </summary>
        public string externalId { get; set; }
    }
}
