using One.MesReport.Functions;
using One.MesReport.Functions.WarehouseIV;
using One.MesReport.Functions.WarehouseIV.IvTable;
using System.Web;

namespace Warehouse.WebApi.Warehouse  
{
    public partial class StockOutController : BaseController
    {
        public void GetIvTest()
        {
             
        }
    }
}
