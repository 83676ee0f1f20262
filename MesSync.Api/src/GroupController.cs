/*
 * Exchanges security codes with the sync tool: one action returns the ListSecurityCode result for
 * a profile, the other stores an array posted in the body and reports the resulting message.
 */
using One.MesGroup;
using One.MesGroup.Poly;

namespace One.MesSync
{

    [Apewer.Api("Group")]
    public class GroupController : ControllerBase
    {
        
        public void GetSecurityCodeMaxId()
        {
            var profile = Request.Parameter("profile");
            // A fresh Service is used here instead of the base Poly instance.
            SecurityCode max_id = new Service().ListSecurityCode(profile);
            Response.Data = max_id.Json();
        }
        public void SaveSecurityCode()
        {
            var arg = Request.Data.Array<SecurityCode>();
            var msg = new Service().AddSecurityCode(arg);
            Response.Data.SetProperty("msg", msg);
        }

    }

}
