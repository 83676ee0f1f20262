namespace One.MesReport.Model
{
    /// <summary>
    /// 当前工单信息
    /// </summary>
    public class WksWoInfo
    {
        /// <summary>
        /// 工单
        /// </summary>
        public string workorder { get; set; }

        /// <summary>
        /// 需求功率
        /// </summary>
        public string demandpower { get; set; }

        /// <summary>
        /// 计划数量
        /// </summary>
        public string planqty { get; set; }

        /// <summary>
        /// 电池厂家
        /// </summary>
        public string cellfactory { get; set; }

        /// <summary>
        /// 电池片效
        /// </summary>
        public string celleff { get; set; }

        /// <summary>
        /// 电池uop
        /// </summary>
        public string celluop { get; set; }

        /// <summary>
        /// 玻璃厂家
        /// </summary>
        public string glassfactory { get; set; }

        /// <summary>
        /// EVA厂家
        /// </summary>
        public string evafactory { get; set; }

        /// <summary>
        /// 背板厂家
        /// </summary>
        public string bksfactory { get; set; }
    }
}
