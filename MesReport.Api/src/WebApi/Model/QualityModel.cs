/*
 * Seven Required strings, so under DataAnnotations validation every one, the time window and flag
 * included, must be non-null and non-blank. Because flag is text rather than an int or bool, any
 * non-blank value passes, not only the two values its comment lists.
 */
namespace Warehouse.WebApi.Model
{
    public class QualityModel
    {
        /// <summary>
        /// 工令
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string WorkOrder { get; set; }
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
        /// Serialnum, like WorkOrder here, is a single string, whereas the repair and pressure
        /// models carry work orders as a list.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string Serialnum { get; set; }
        /// <summary>
        /// 工令明细
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string WorkerOrderDetail { get; set; }
        [System.ComponentModel.DataAnnotations.Required]
        public string DefectType { get; set; }
        /// <summary>
        /// 标记变量  1:查列表;0:查样板件
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string flag { get; set; }
    }
}
