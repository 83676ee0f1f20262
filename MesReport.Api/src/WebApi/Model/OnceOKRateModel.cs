/*
 * Query input of four required strings: work time, workshop and a begin and end test time, none of
 * which may be blank.
 */
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    public class OnceOKRateModel
    {
        [Required]
        public string WorkTime { get; set; }

        [Required]
        public string TestTimeBegin { get; set; }

        [Required]
        public string TestTimeEnd { get; set; }

        [Required]
        public string WorkShop { get; set; }
    }
}
