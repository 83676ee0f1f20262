/*
 * Equipment code, lot number and startTime must be non-blank under DataAnnotations validation. All
 * four values are kept as strings with no time parsing.
 */
namespace Warehouse.WebApi.Model
{
    public class LaminateModel
    {
        /// <summary>
        /// 设备编码
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string EquipmentCode { get; set; }

        /// <summary>
        /// 批次号
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string LotNumber { get; set; }

        /// <summary>
        /// 流转时间
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string startTime { get; set; }

        /// <summary>
        /// endTime alone carries no Required attribute, so it may be left null or empty.
        /// </summary>
        public string endTime { get; set; }
    }
}
