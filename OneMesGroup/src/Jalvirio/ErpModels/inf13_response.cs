/*
 * Reply with a code and a message, together with the shipnote and the status it reports on.
 */
using System;

namespace One.MesGroup.Jalvirio.ErpModels
{
    [Serializable]
    public sealed class inf13_response
    {
        public int code { get; set; }
        public string message { get; set; }
        /// <summary>
        /// 物流单号
        /// </summary>
        public string shipnote { get; set; }
        /// <summary>
        /// 物流状态
        /// </summary>
        public string status { get; set; }
    }
}
