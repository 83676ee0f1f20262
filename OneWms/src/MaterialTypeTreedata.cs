/*
 * Tree node linking id to parent pId, with value and label fields.
 */
using Apewer.Source;

namespace One.Wms
{
    [Table(AllProperties = true)]
    public class MaterialTypeTreedata
    {
        public string id { get; set; }

        public string pId { get; set; }

        public string value { get; set; }

        public string label { get; set; }
    }
}
