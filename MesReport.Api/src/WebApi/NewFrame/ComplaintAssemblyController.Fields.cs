/*
 * Declares the fields of the partial ComplaintAssemblyController: a ComplaintAssemblyDal created
 * for each controller instance, and a DbUtility built once from Dao.MesMain() and shared by every
 * instance.
 */
using Apewer.AspNetBridge;
using NLog;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using One;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using Warehouse.DAL.Report;
using One.MesReport;

namespace Warehouse.WebApi.NewFrame
{
    public partial class ComplaintAssemblyController : BaseController
    {
        ComplaintAssemblyDal ComplaintAssemblyDal = new ComplaintAssemblyDal();
        private static DbUtility dbhelp = new DbUtility(Dao.MesMain());
    }
}
