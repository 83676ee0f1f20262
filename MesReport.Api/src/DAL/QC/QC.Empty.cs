using System.Data.SqlClient;
using System.Web;
using Warehouse.BLL.CommFunc;

namespace Warehouse.DAL.QC
{
    public partial class QC
    {

    }
}
