/*
 * Minimal id and name pair for a material type.
 */
using Apewer.Source;

namespace One.Wms
{
    [Table(AllProperties = true)]
    public class MaterialType
    {
        public string id { get; set; }

        public string name { get; set; }
    }
}
