/*
 * Holds one gear row for a work order. Min and Max bound the range as decimals, and OptionId
 * selects the WoSettingOption text that decides whether each end is inclusive.
 */
namespace One.MesMain
{
    /// <summary>工单的档位设置：Type 为 NormalPowerGear（功率档）或 NormalCurrentGear（电流档，ManagerData 为所属的功率档）。</summary>
    public class NormalGear
    {
        public int Id { get; set; }

        public string WorkOrder { get; set; }

        public string Type { get; set; }

        public string Gear { get; set; }

        public decimal Min { get; set; }

        public decimal Max { get; set; }

        /// <summary>区间的写法（WoSettingOption），例如 ≤Pmax&lt;。</summary>
        public int OptionId { get; set; }

        public string ManagerData { get; set; }
    }
}
