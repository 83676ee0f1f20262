/*
 * Machine has no Required attribute and may be omitted. WorkShop and the begin/end times must be
 * non-blank strings under DataAnnotations validation.
 */
namespace Warehouse.WebApi.Model
{
    public class OnceFragmentationRateModel
    {
        public string Machine { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        public string WorkShop { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        public string TestTimeBegin { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        public string TestTimeEnd { get; set; }

    }
}
