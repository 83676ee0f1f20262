/*
 * Empty service type deriving from ServiceBase, with a constructor that does nothing.
 */
using One;
using One.MesGroup;

namespace One.Wms.Rm
{
    public class RmOutSourceService : ServiceBase
    {

        public RmOutSourceService()
        {
          
        }


    }
}
