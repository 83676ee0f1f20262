using One;
using One.MesGroup;

namespace One.Wms
{
    public class StockService : ServiceBase<Accessor>
    {
        public Factory[] ListFactory()
        {
            return Dao.Query<Factory>(1);
        }
    }
}
