/*
 * Required begin and end test times and a pallet number, each rejected when blank.
 */
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    public class VelriBexModel
    {
        [Required]
        public string TestTimeBegin { get; set; }

        [Required]
        public string TestTimeEnd { get; set; }

        [Required]
        public string PalletNum { get; set; }
    }
}
