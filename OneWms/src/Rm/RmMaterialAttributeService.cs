/*
 * Lists, saves and deletes material-type attribute definitions by opening a
 * RmMaterialAttributeAccessor for the given profile and the service's Lang, forwarding one call
 * and disposing the accessor.
 */
using One;
using One.MesGroup;
using System.Collections.Generic;

namespace One.Wms.Rm
{
    public class RmMaterialAttributeService : ServiceBase
    {
        public List<RMaterialTypeAttribute> GetAll(string profile, string key, string status, string code)
        {
            using (var accessor = new RmMaterialAttributeAccessor(profile, Lang))
            {
                return accessor.GetMaterialTypeAttributeList(key, status, code);
            }
        }

        public string SaveAttribute(EditRMaterialTypeAttributeModel model, string username)
        {
            // The profile comes from the model itself; the result is null on success or an error
            // message.
            using (var accessor = new RmMaterialAttributeAccessor(model.profile, Lang))
            {
                return accessor.SaveTypeAttribute(model, username);
            }
        }

        public string DeleteMaterialTypeAttribute(string profile, string ids)
        {
            using (var accessor = new RmMaterialAttributeAccessor(profile, Lang))
            {
                return accessor.deleteAttribute(ids);
            }
        }
    }
}
