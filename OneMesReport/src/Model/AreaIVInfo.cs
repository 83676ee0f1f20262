namespace One.MesReport.Model
{
    /// <summary>
    /// 各工厂功率档分布（A、B、N、M线）
    /// </summary>
    public class AreaIVInfo
    {
        /// <summary>
        /// 工厂代码
        /// </summary>
        public string area_code { get; set; }

        /// <summary>
        /// 产线
        /// </summary>
        public string line_id { get; set; }

        /// <summary>
        /// 功率档代码
        /// </summary>
        public int power_grade { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public int num { get; set; }
    }
}
