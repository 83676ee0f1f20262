/*
 * Holds two strings, each Required, so DataAnnotations validation fails when either is null, empty
 * or whitespace only.
 */
namespace Warehouse.WebApi.Model
{
    public class InventoryModel
    {
        /// <summary>
        /// 库区
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string Stock { get; set; }
        /// <summary>
        /// 库位
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string Location { get; set; }
    }
}
