using System;

namespace One.MesReport.Model
{
    /// <summary>
    /// 一周生产安排明细
    /// </summary>
    public class WeekSaleOrderInfo
    {
        /// <summary>
        /// 销售订单
        /// </summary>
        public string SaleOrder { get; set; }

        /// <summary>
        /// 客户
        /// </summary>
        public string Customer { get; set; }

        /// <summary>
        /// 生产时间
        /// </summary>
        public DateTime BeginTime { get; set; }

        /// <summary>
        /// 生产时间
        /// </summary>
        public string ProductTime { get { return BeginTime.Lucid(); } }

        /// <summary>
        /// 生产数量
        /// </summary>
        public long SaleNum { get; set; }

        /// <summary>
        /// 电池型号
        /// </summary>
        public string crys_type_desc { get; set; }

        /// <summary>
        /// 已生产数量
        /// </summary>
        public long productNum { get; set; }

        /// <summary>
        /// 电池片UOP
        /// </summary>
        public string cell_type { get; set; }

        /// <summary>
        /// 组件UOP
        /// </summary>
        public string serial_type { get; set; }


    }
}
