/*
 * Header of an inf11 request: subsidiary, external id, date, item, BOM and revision, quantity,
 * units, the source and target locations, and an array of inf11_line rows.
 */
using Apewer;
using System;

namespace One.MesGroup.Jalvirio.ErpModels
{
    [Serializable]
    public sealed class inf11_request : IToJson
    {
        public string subsidiary { get; set; }
        public string externalId { get; set; }
        public DateTime tranDate { get; set; }
        /// <summary>
        /// 物料
        /// </summary>
        public string item { get; set; }
        /// <summary>
        /// BOM
        /// </summary>
        public string billofmaterials { get; set; }
        /// <summary>
        /// 版本
        /// </summary>
        public string billofmaterialsrevision { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public double quantity { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string units { get; set; }
        /// <summary>
        /// 原库房
        /// </summary>
        public string location { get; set; }
        /// <summary>
        /// 目标库位
        /// </summary>
        public string tolocatoin { get; set; }
        /// <summary>
        /// 明细行
        /// </summary>
        public inf11_line[] line { get; set; }

        /// <summary>
        /// Builds the JSON from an anonymous object so that tranDate can be replaced by its Lucid
        /// text. The other fields keep their names and values, with tolocatoin spelled as declared.
        /// None of them gets a default for null, unlike bin in inf11_line.
        /// </summary>
        public Json ToJson() => Json.From(new
        {
            subsidiary,
            externalId,
            tranDate = tranDate.Lucid(true, false, true, true),
            item,
            billofmaterials,
            billofmaterialsrevision,
            quantity,
            units,
            location,
            tolocatoin = tolocatoin,
            line,
        }, false);
    }
}
