namespace Warehouse.WebApi
{
    /// <summary>
    /// 说明：Parameter
    /// </summary>
    public class GetKPIResponseModel
    {
        /// <summary>
        /// 工单
        /// </summary>
        public string WorkOrder { get; set; }

        /// <summary>
        /// 计划产量
        /// </summary>
        public string PlanQty { get; set; }

        /// <summary>
        /// 入库直通率
        /// </summary>
        public string DCInputRate { get; set; }

        /// <summary>
        /// 内部一次维修率
        /// </summary>
        public string OnceRepairRate { get; set; }

        /// <summary>
        /// 序列号报废量
        /// </summary>
        public string serialScrapRate { get; set; }

        /// <summary>
        /// 全检工位入库数量
        /// </summary>
        public string QJOutputRate { get; set; }

        /// <summary>
        /// NG直通率
        /// </summary>
        public string NGDefectRate { get; set; }

        /// <summary>
        /// 直通率
        /// </summary>
        public string ThroughRate { get; set; }

        /// <summary>
        /// A类产品率
        /// </summary>
        public string ARate { get; set; }

        /// <summary>
        /// 包装率
        /// </summary>
        public string PackRate { get; set; }

        /// <summary>
        /// 工单完成率
        /// </summary>
        public string WorkFinishRate { get; set; }

    }
}
