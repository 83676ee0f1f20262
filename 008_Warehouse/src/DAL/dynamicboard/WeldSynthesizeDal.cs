using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.dynamicboard
{
    public class WeldSynthesizeDal
    {
    }
}
