/*
 * Four strings. Equipment code, lot number and startTime are Required, while endTime has no
 * attribute, so validation passes with it null or empty.
 */
namespace Warehouse.WebApi.Model
{
    public class LaminateHisModel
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

        [System.ComponentModel.DataAnnotations.Required]
        public string startTime { get; set; }

        /// <summary>
        /// 流转时间
        /// </summary>
        public string endTime { get; set; }
    }
}
