/*
 * Query input of eleven string properties: ten required and non-blank, plus the optional
 * WorkClass.
 */
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    using System.ComponentModel.DataAnnotations;

    public class StationNbrAndGoingWKSNew
    {

        [Required]
        public string Grade { get; set; }

        [Required]
        public string WorkTime { get; set; }

        /// <summary>
        /// WorkClass is the only property without [Required], so it may arrive null.
        /// </summary>
        public string WorkClass { get; set; }

        [Required]
        public string Sales { get; set; }

        [Required]
        public string WorkOrder { get; set; }

        [Required]
        public string Station { get; set; }

        [Required]
        public string Machine { get; set; }

        [Required]
        public string WorkShop { get; set; }

        [Required]
        public string TestTimeBegin { get; set; }

        [Required]
        public string TestTimeEnd { get; set; }

        /// <summary>
        /// The lowercase field property is validated like the others and must be non-blank.
        /// </summary>
        [Required]
        public string field { get; set; }

    }
}
