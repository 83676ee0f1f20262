/*
 * Query input of eight required strings, a single work order among them, so every filter,
 * container and pallet numbers included, must be non-blank for the request to validate.
 */
namespace Warehouse.WebApi.Model
{
    using System.ComponentModel.DataAnnotations;
   public class PackOutputControllerModel
    {
        [Required]
        public string WorkOrder { get; set; }

        [Required]
        public string TestTimeBegin { get; set; }

        [Required]
        public string TestTimeEnd { get; set; }

        [Required]
        public string WorkShop { get; set; }

        [Required]
        public string SerialNum { get; set; }

        [Required]
        public string Checkno { get; set; }

        [Required]
        public string ContainerNum { get; set; }

        [Required]
        public string PalletNum { get; set; }
    }
}
