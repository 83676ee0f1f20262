using System.Data.SqlClient;
using One;
using One.MesReport;
using Apewer;
using Warehouse.Models;
using Apewer.Web;

namespace Warehouse.WebApi
{
    /// <summary>
    /// 2020年11月16日 新WIP统计表
    /// </summary>
    public partial class WOFinsihStatusNewController : BaseController
    {
    }
}
