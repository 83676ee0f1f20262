/*
 * Carries one CTM result for display: its scalar values are strings, while per-gear figures sit in
 * Gear and PowerGrades.
 */
using System;

namespace One.MesMain
{
    /// <summary>
    /// 一个时段、产线和工单的 CTM：测试数量、平均功率、理论功率、CTM 和各功率档的数量与占比。
    /// </summary>
    [Serializable]
    public class CtmResponsejx
    {
        public string Date { get; set; }

        public string Time { get; set; }

        public string LineDesc { get; set; }

        public string Workorder { get; set; }

        public string BusbarTypeDesc { get; set; }

        public string Eff { get; set; }

        public string Uop { get; set; }

        public string CellQtyValue { get; set; }

        public string TheoryPower { get; set; }

        public string TestNumber { get; set; }

        public string AvgPower { get; set; }

        public string Ctm { get; set; }

        /// <summary>
        /// Gear holds only gear names; each PowerGrades entry adds a count and a share to a gear.
        /// </summary>
        public string[] Gear { get; set; }

        public PowerGrade[] PowerGrades { get; set; }

        public string Good { get; set; }
    }
}
