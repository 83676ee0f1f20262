using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.Report
{
    public class SuppliesConsumedDal
    {
    }
}
