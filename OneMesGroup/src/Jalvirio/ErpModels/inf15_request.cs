using Apewer;
using System;

namespace One.MesGroup.Jalvirio.ErpModels
{
    /// <summary>
    /// 物流单创建回传
    /// </summary>
    [Serializable]
    public sealed class inf15_request : IToJson
    {
        /// <summary>
        /// 子公司
        /// </summary>
        public string subsidiary { get; set; }
        /// <summary>
        /// 外部请求ID
        /// </summary>
        public string externalId { get; set; }
        /// <summary>
        /// 交易日期
        /// </summary>
        public DateTime tranDate { get; set; }
        /// <summary>
        /// 物流单号
        /// </summary>
        public string shippingnote { get; set; }
        /// <summary>
        /// 发货库房
        /// </summary>
        public string Location { get; set; }  
        /// <summary>
        /// 注释
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 物流单明细
        /// </summary>
        public inf15_line[] line { get; set; }

        /// <summary>
        /// A null memo is sent as an empty string; the Location key keeps its capital L because
        /// anonymous member names become JSON keys.
        /// </summary>
        public Json ToJson() => Json.From(new
        {
            subsidiary,
            externalId,
            tranDate = tranDate.Lucid(true, false, true, true),
            shippingnote,
            Location,
            memo = memo ?? "",
            line
        }, false);
    }
}
