/*
 * Sub-batch detail of an inf15 line whose ToJson replaces null values with empty text before they
 * are sent.
 */
using Apewer;
using System;

namespace One.MesGroup.Jalvirio.ErpModels
{
    /// <summary>
    /// 子批明细
    /// </summary>
    [Serializable]
    public sealed class inf15_detail : IToJson
    {
        /// <summary>
        /// 子批ID
        /// </summary>
        public int invdetLineid { get; set; }
        /// <summary>
        /// 子批号
        /// </summary>
        public string invdetNumber { get; set; }
        /// <summary>
        /// 失效日期
        /// </summary>
        public DateTime? invdetExpDate { get; set; }
        /// <summary>
        /// 出库数量
        /// </summary>
        public int invdetQuantity { get; set; }
        /// <summary>
        /// 库位
        /// </summary>
        public string bin { get; set; }

        /// <summary>
        /// invdetExpDate is nullable, so its Lucid text can be null, and the ?? turns that into
        /// empty text. bin also becomes empty text when null, while invdetNumber is passed on as it
        /// is.
        /// </summary>
        public Json ToJson() => Json.From(new
        {
            invdetLineid,
            invdetNumber,
            invdetExpDate = invdetExpDate.Lucid(true, false, true, true) ?? "",
            invdetQuantity,
            bin = bin ?? "",
        }, false);
    }
}
