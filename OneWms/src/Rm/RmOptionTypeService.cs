/*
 * Hands a name query to RmOptionTypeAccessor.GetTypePage under the given profile and returns its
 * list.
 */
using One;
using System.Collections.Generic;

namespace One.Wms.Rm
{
    public class RmOptionTypeService : ServiceBase
    {
        public List<ROptionsType> GetTypePage(string profile, string name)
        {
            using var accessor = new RmOptionTypeAccessor(profile, Lang);
            return accessor.GetTypePage(name);
        }
    }
}
