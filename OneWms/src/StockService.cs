/*
 * Lists factories through the inherited Dao, using the same query call as the login service.
 */
using One;
using One.MesGroup;
using One.MesGroup.Poly;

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
