/*
 * Query input where the time window, Worker and WorkTime are required non-blank strings, while
 * NickName and WorkClass are optional and may arrive null.
 */
namespace Warehouse.WebApi.Model
{
    using System.ComponentModel.DataAnnotations;

    public class OperatorQualityModel
    {
        [Required]
        public string TestTimeBegin
        { get; set; }

        [Required]
        public string TestTimeEnd
        { get; set; }

        [Required]
        public string Worker
        { get; set; }

        public string NickName
        { get; set; }

        [Required]
        public string WorkTime
        { get; set; }

        public string WorkClass
        { get; set; }
    }
}
