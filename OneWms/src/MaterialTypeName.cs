/*
 * Code and name pair for a material type.
 */
using Apewer.Source;

namespace One.Wms
{
    [Table(AllProperties = true)]
    public class MaterialTypeName
    {
        public string Code { get; set; }

        public string name { get; set; }
    }
}
