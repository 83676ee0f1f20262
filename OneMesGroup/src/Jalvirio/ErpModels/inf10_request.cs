using Apewer;
using System;

namespace One.MesGroup.Jalvirio.ErpModels
{
    /// <summary>
    /// 库存调拨参数
    /// </summary>
    [Serializable]
    public sealed class inf10_request : IToJson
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
        /// 整单移转类型
        /// </summary>
        public int tranType { get; set; }

        /// <summary>
        /// 原库房
        /// </summary>
        public string fromLocation { get; set; }

        /// <summary>
        /// 目标库房
        /// </summary>
        public string toLocatiom { get; set; }

        /// <summary>
        /// 工单号
        /// </summary>
        public string woId { get; set; }

        /// <summary>
        /// 注释
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// Sent to the ERP as is, next to woId.
        /// </summary>
        public string newwoid { get; set; }

        /// <summary>
        /// 调拨明细
        /// </summary>
        public inf10_line[] line { get; set; }

        /// <summary>
        /// Dates go out through Lucid rather than as a raw DateTime, so the ERP receives a text
        /// date; newwoid and the misspelt toLocatiom are sent under exactly these names.
        /// </summary>
        public Json ToJson() => Json.From(new
        {
            subsidiary,
            externalId,
            tranDate = tranDate.Lucid(true, false, true, true),
            tranType,
            fromLocation,
            toLocatiom,
            woId,
            memo,
            newwoid = newwoid,
            line
        }, false);
    }
}
