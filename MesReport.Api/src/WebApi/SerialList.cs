/*
 * Carries three string values with no parsing or validation of their contents.
 */
namespace Warehouse.WebApi
{
    public class SerialList
    {
        public string SerialNbrList { get; set; }

        public string BeginTime { get; set; }

        public string EndTime { get; set; }
    }
}
