using System.Collections.Generic;

namespace Warehouse.WebApi.NewReport.Tool
{
    /// <summary>
    /// Builds a row with columns known only at run time: PropertyName names the column that the
    /// next Property assignment fills; DicProperty holds the row in the order the columns were set.
    /// </summary>
    public class DynamicModelHelp
    {
        public string PropertyName { get; set; }

        public object Property { set { DicProperty[PropertyName] = value; } }

        public Dictionary<string, object> DicProperty { get; } = new Dictionary<string, object>();
    }
}
