/*
 * Result object with two string fields, res and msg, and no default values.
 */
namespace Warehouse
{
    public class ReturnMsg
    {
        public string res { get; set; }

        public string msg { get; set; }
    }
}
