/*
 * Detail query input: a required work-order list, seven required non-blank strings, and PalletLike
 * as the only optional filter.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
   public class PackOutputDetailControllerModel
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

        /// <summary>
        /// PalletLike carries no attribute, so it may be null while PalletNum must still be
        /// supplied.
        /// </summary>
        public string PalletLike { get; set; }
    }
}
