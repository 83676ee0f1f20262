/*
 * Same eight Required fields as RepairModel, plus SelectDefectGroup and SelectDefectType. These
 * two carry no attribute and may be null or empty.
 */
using System.Collections.Generic;

namespace Warehouse.WebApi.Model
{
    /// <summary>
    /// The Required WorkOrder list fails validation only when null, and an empty list passes. The
    /// Required strings fail on null, empty or whitespace.
    /// </summary>
    public class RepairNewModel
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
        /// <summary>
        /// SelectDefectGroup sits beside the single Defect string. Nothing here relates the two or
        /// checks whether they overlap.
        /// </summary>
        public List<string> SelectDefectGroup { get; set; }

        public string SelectDefectType { get; set; }
    }
}
