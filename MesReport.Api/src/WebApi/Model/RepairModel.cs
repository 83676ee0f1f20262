/*
 * Holds one list of work orders and seven strings, all marked Required. The begin/end times stay
 * text, so neither their format nor their order is checked in this class.
 */
using System.Collections.Generic;

namespace Warehouse.WebApi.Model
{
    /// <summary>
    /// Required on the WorkOrder list rejects only null, so an empty list validates. The strings
    /// also fail when empty or whitespace only.
    /// </summary>
    public class RepairModel
    {
        /// <summary>
        /// 订单号
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string SaleOrder { get; set; }
        /// <summary>
        /// 工令
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public List<string> WorkOrder { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string TestTimeBegin { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string TestTimeEnd { get; set; }
        /// <summary>
        /// 不良类型
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string Defect { get; set; }
        /// <summary>
        /// 车间
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string WorkShop { get; set; }
        [System.ComponentModel.DataAnnotations.Required]
        public string WorkStation { get; set; }
        /// <summary>
        /// 组件号
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string SerialNum { get; set; }

    }
}
