/*
 * Eleven string fields, every one marked Required, so DataAnnotations validation fails unless all
 * are non-null and contain at least one non-whitespace character.
 */
namespace Warehouse.WebApi.Model
{
    public class MaterialTraceabilityModel
    {
        [System.ComponentModel.DataAnnotations.Required]
        public string WorkShop { get; set; }
        [System.ComponentModel.DataAnnotations.Required]
        public string Station { get; set; }
        [System.ComponentModel.DataAnnotations.Required]
        public string ChildBatches { get; set; }
        [System.ComponentModel.DataAnnotations.Required]
        public string MotherBatches { get; set; }
        /// <summary>
        /// SerialNum and Serials are distinct properties, and no relation between the single value
        /// and the other is checked here.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string SerialNum { get; set; }
        /// <summary>
        /// The time window stays text, so neither its format nor begin not exceeding end is
        /// checked.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string TestTimeBegin { get; set; }
        [System.ComponentModel.DataAnnotations.Required]
        public string TestTimeEnd { get; set; }
        [System.ComponentModel.DataAnnotations.Required]
        public string Serials { get; set; }
        [System.ComponentModel.DataAnnotations.Required]
        public string SaleOrder { get; set; }
        [System.ComponentModel.DataAnnotations.Required]
        public string WorkOrder { get; set; }
        [System.ComponentModel.DataAnnotations.Required]
        public string MaterialCode { get; set; }
    }
}
