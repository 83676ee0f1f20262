using One;
using One.MesGroup;
using One.Wms.Rm.Create;

namespace One.Wms.Rm
{
    public class RmOutSourceService : ServiceBase
    {

        public RmOutSourceService()
        {
          
        }


    }
}
