/*
 * Unvalidated lookup input: a snake-case serial, the elType and elSource strings, and a boolean
 * that defaults to false.
 */
namespace Warehouse.WebApi.Model
{
    public class queryinfopathmodel
    {
        public string serial_nbr { get; set; }

        public string elType { get; set; }

        public string elSource { get; set; }

        public bool isDelegate { get; set; }
    }
}
