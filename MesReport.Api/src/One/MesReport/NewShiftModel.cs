using System.Collections.Generic;
using Apewer;
using One;
using System.ComponentModel.DataAnnotations;

namespace One.MesReport {
    /// <summary>
    /// Shift query taking a list of work orders. type and mod hold "1" or "2" as text. Where
    /// validation runs, [Required] rejects a null WorkOrder list but not an empty one.
    /// </summary>
    public class NewShiftModel {

        /// <summary>
        /// 班次日期
        /// </summary>
        [Required]
        public string WorkTime { get; set; }
        /// <summary>
        /// 班次类型
        /// </summary>
        [Required]
        public string WorkClass { get; set; }
        /// <summary>
        /// 生产工单集合
        /// </summary>
        [Required]
        public List<string> WorkOrder { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        [Required]
        public string TestTimeBegin { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        [Required]
        public string TestTimeEnd { get; set; }
        /// <summary>
        /// 车间
        /// </summary>
        [Required]
        public string WorkShop { get; set; }
        /// <summary>
        /// 工位/产线
        /// </summary>
        [Required]
        public string Station { get; set; }
        /// <summary>
        /// 查询类型 1为全部，2为工单查询
        /// </summary>
        [Required]
        public string type { get; set; }
        /// <summary>
        /// 查询返回模式 1为java全部返回,2为根据前三个参数分页查询
        /// </summary>
        [Required]
        public string mod { get; set; }

    }
}
