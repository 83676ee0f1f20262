/*
 * A Required begin/end time window kept as text; nothing here checks that begin comes before end.
 */
namespace Warehouse.WebApi.Model
{
    public class KPIModel
    {
        [System.ComponentModel.DataAnnotations.Required]
        public string TestTimeBegin { get; set; }
        [System.ComponentModel.DataAnnotations.Required]
        public string TestTimeEnd { get; set; }
    }
}
