/*
 * Repeats the four fields of PressureModel in a separate class, with no inheritance, and adds a
 * workorder string, an OrderNum list and an AreaCode.
 */
using System.Collections.Generic;

namespace Warehouse.WebApi.Model
{
    public class PressureModelnew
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

        /// <summary>
        /// workorder differs from WorkOrder only in letter case. It is a separate, optional string,
        /// and nothing ties it to the list.
        /// </summary>
        public string workorder { get; set; }
        /// <summary>
        /// 托数
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public List<string> OrderNum { get; set; }

        /// <summary>
        /// AreaCode is Required. The OrderNum list above fails validation only when null, not when
        /// empty.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string AreaCode { get; set; }
    }
}
