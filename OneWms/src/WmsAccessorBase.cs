using Apewer.Source;
using System.Collections.Generic;
using One.MesGroup;

namespace One.Wms
{
    /// <summary>Base of the warehouse accessors: the mes_group accessor with the language for messages and dynamic rows.</summary>
    public class WmsAccessorBase : AccessorBase
    {
        public OneLanguage Lang { get; protected set; }

        public WmsAccessorBase(IDbClient source, OneLanguage lang) : base(source)
        {
            Lang = lang;
        }

        /// <summary>Rows of the query as dynamic objects.</summary>
        public dynamic[] Dynamic(string sql, Dictionary<string, object> parameters = null) => Source.Dynamic(sql, parameters);
    }
}
