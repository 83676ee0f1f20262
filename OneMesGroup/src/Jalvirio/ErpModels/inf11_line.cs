/*
 * Sub-batch line of an inf11 request that holds nested inf11_detail records and builds its own
 * JSON through ToJson.
 */
using Apewer;
using System;

namespace One.MesGroup.Jalvirio.ErpModels
{
    [Serializable]
    public sealed class inf11_line : IToJson
    {
        /// <summary>
        /// 子批ID
        /// </summary>
        public int invdetLineid { get; set; }
        /// <summary>
        /// 子批
        /// </summary>
        public string invdetNumber { get; set; }
        /// <summary>
        /// 日期
        /// </summary>
        public DateTime invdetExpDate { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public double invdetQuantity { get; set; }
        /// <summary>
        /// 库位
        /// </summary>
        public string bin { get; set; }
        /// <summary>
        /// 工单
        /// </summary>
        public string invdetwoid { get; set; }
        public inf11_detail[] inventoryDetail { get; set; }

        /// <summary>
        /// Emits the fields in declaration order and turns invdetExpDate into text with Lucid. A
        /// null bin is written as empty text, while a null invdetwoid or inventoryDetail gets no
        /// default.
        /// </summary>
        public Json ToJson() => Json.From(new
        {
            invdetLineid,
            invdetNumber,
            invdetExpDate = invdetExpDate.Lucid(true, false, true, true),
            invdetQuantity,
            bin = bin ?? "",
            invdetwoid,
            inventoryDetail
        }, false);
    }
}
