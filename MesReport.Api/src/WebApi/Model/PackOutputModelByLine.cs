/*
 * Unvalidated filter of a pack date range, area code and line, all plain strings.
 */
namespace Warehouse.WebApi.Model
{
   public class PackOutputModelByLine
    {
        public string PackDateBegin { get; set; }
        public string PackDateEnd { get; set; }

        public string AreaCode { get; set; }

        public string Line { get; set; }
    }
}
