/*
 * Sets up HomeBoardController's data-access objects, which are created anew with each controller
 * instance, and a logger that all instances share.
 */
using System.Net.Http;
using Newtonsoft.Json;
using Warehouse.DAL.Report.DeviceDal;
using Warehouse.DAL.HomeBoard;
using System.ComponentModel.DataAnnotations;
using Warehouse.DAL.Report;
using Warehouse.WebApi.Tools;
using NPOI.SS.UserModel;

namespace Warehouse.WebApi.HomeBoard
{
    public partial class HomeBoardController : BaseController
    {
        private HomeBoardDal _homeBoardDal = new HomeBoardDal();
        private ConformityRateDal _conformityRateDal = new ConformityRateDal();
        private ComprehensiveYieldDal _comprehensiveYieldDal = new ComprehensiveYieldDal();

        /// <summary>
        /// Static, so every HomeBoardController instance writes through this single logger instead
        /// of creating its own.
        /// </summary>
        private static LoggerHelper _logger = new LoggerHelper("HomeBoard");

        public HomeBoardController()
        {
        }
    }
}
