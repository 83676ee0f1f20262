/*
 * Serializable holder of four string values for one pallet record, with no behaviour.
 */
using System;

namespace One.Wms.Wh
{
    [Serializable]
    public class PalletInCheckPlanModel
    {
        public string 盘点计划单 { get; set; }
        public string 托盘号 { get; set; }
        public string 盘点时间 { get; set; }
        public string 盘点人 { get; set; }
    }
}
