/*
 * The same eight filters as the single-order pack-output input, except that WorkOrder is a list;
 * the list passes when empty, but each of the seven strings must be non-blank.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    using System.ComponentModel.DataAnnotations;
    public class PackOutputNewModel
    {
        [Required]
        public List<string> WorkOrder { get; set; }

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
