/*
 * A serializable data holder with no Table attribute, whose four properties take their values by
 * name from the columns of a trace query.
 */
using System;

namespace One.MesLevel2
{
    /// <summary>
    /// 层压记录关联的工单，按列名从 laminate_hist 的查询填充。
    /// </summary>
    [Serializable]
    public class LanimateTrace
    {
        public string LotNumber { get; set; }

        public string EquipmentCode { get; set; }

        public string Workorder { get; set; }

        public DateTime PhaseTime { get; set; }
    }
}
