using System;
using One;

namespace One.MesReport.Model
{
    public class WordingSaleorder
    {
        /// <summary>
        /// 销售订单
        /// </summary>
        public string SaleOrder { get; set; }

        /// <summary>
        /// 工单
        /// </summary>
        public string workorder { get; set; }

        /// <summary>
        /// 组件类型
        /// </summary>
        public string productType { get; set; }

        /// <summary>
        /// 电池类型
        /// </summary>
        public string crys_type_desc { get; set; }

        /// <summary>
        /// 功率档
        /// </summary>
        public string PowerGear { get; set; }

        /// <summary>
        /// 功率段
        /// </summary>
        public string descriptions { get; set; }

        /// <summary>
        /// 开工时间
        /// </summary>
        public DateTime BeginTime { get; set; }

        /// <summary>
        /// 销售订单可出货数量
        /// </summary>
        public string SaleNum { get; set; }

        /// <summary>
        /// 开工日期
        /// </summary>
        public string ProductTime { get { return BeginTime.Lucid(); } }

        /// <summary>
        /// 工作中产出（工单可出货数量）
        /// </summary>
        public string workingYield { get; set; }

        /// <summary>
        /// 订单累计产出（销售订单累计完成数量）
        /// </summary>
        public string orderYield { get; set; }

    }
}
