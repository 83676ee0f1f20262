/*
 * Holds seven string fields about one finished component, each with a Required attribute. Under
 * DataAnnotations validation, a null, empty or whitespace-only value in any one of them fails.
 */
namespace Warehouse.WebApi.Model
{
    /// <summary>
    /// All values stay strings, so Status and the pallet and container numbers pass through as
    /// given, with no format, length or allowed-value check in this class.
    /// </summary>
    public class FininshProductModel
    {
        /// <summary>
        /// 工令
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string WorkOrder { get; set; }
        /// <summary>
        /// 组件序列号
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string Serialno { get; set; }
        /// <summary>
        /// 销售订单
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string Sales { get; set; }
        /// <summary>
        /// 车间
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string WorkShop { get; set; }
        /// <summary>
        /// 组件状态
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string Status { get; set; }
        /// <summary>
        /// 托盘
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string Palletno { get; set; }
        /// <summary>
        /// 归集号
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string Containerno { get; set; }
    }
}
