/*
 * Holds this controller part's shared state: a logger for the class and its own
 * MalDistributionDal, created whenever a controller is constructed.
 */
using Warehouse.DAL.Report.TalneLinDal;
using System.Web;
using NLog;

namespace Warehouse.WebApi.NewReport.TalneLinReport
{
    public partial class MalDistributionController : BaseController
    {
        private readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Not static, so each controller instance gets a separate MalDistributionDal.
        /// </summary>
        private readonly MalDistributionDal _malDistribution = new MalDistributionDal();

        public MalDistributionController()
        {

        }
    }
}
