/*
 * Input holding a serial number, a begin/end time window and a list of work orders, all marked
 * Required.
 */
using System.Collections.Generic;

namespace Warehouse.WebApi.Model
{
    /// <summary>
    /// For the WorkOrder list, Required rejects only null, so an empty list passes validation. The
    /// strings also fail when empty or whitespace only.
    /// </summary>
    public class PressureModel
    {
        /// <summary>
        /// 组件号
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string SerialNum { get; set; }
        /// <summary>
        /// 测试开始时间
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string TestTimeBegin { get; set; }
        /// <summary>
        /// 测试终止时间
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string TestTimeEnd { get; set; }
        /// <summary>
        /// 工令
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public List<string> WorkOrder { get; set; }
    }
}
