/*
 * Three strings, each Required, so DataAnnotations validation rejects a null, empty or
 * whitespace-only stock, location or pallet number.
 */
namespace Warehouse.WebApi.Model
{
    public class ShipmentReportModel
    {
        /// <summary>
        /// 成品库
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string Stock { get; set; }
        /// <summary>
        /// 库位
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string StockLocation { get; set; }
        /// <summary>
        /// 托盘号
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string Palletno { get; set; }
    }
}
