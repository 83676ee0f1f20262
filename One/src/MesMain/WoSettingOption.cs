namespace One.MesMain
{
    /// <summary>档位区间的写法，例如 ≤Pmax&lt; 表示 Min ≤ Pmax &lt; Max。</summary>
    public class WoSettingOption
    {
        public int Id { get; set; }

        public string value { get; set; }
    }
}
