/*
 * The JsonProperty attributes map the JSON names Id, chargebackstatus and handlerName to no,
 * status and userName, while remark keeps its own name.
 */
using Newtonsoft.Json;

namespace One.MesSync
{
    /// <summary>原料仓的退料回写任务（MetailBack）的内容：退料单号、状态（2：确认，3：删除）、备注和操作人。</summary>
    public class MetailBackData
    {
        [JsonProperty("Id")]
        public string no { get; set; }

        [JsonProperty("chargebackstatus")]
        public string status { get; set; }

        public string remark { get; set; }

        [JsonProperty("handlerName")]
        public string userName { get; set; }
    }
}
