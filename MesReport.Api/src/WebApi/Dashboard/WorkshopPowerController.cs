/*
 * Holds the workshop power dashboard endpoints. Each POST action ignores its input and forwards to
 * an overload of the same name. Each call passes a fixed pair of integers: 8 and 30, 7 and 30, 7
 * and 30, or 8 and 0. The class is partial, and the dao field is created once per controller
 * instance.
 */
using Apewer;
using Apewer.AspNetBridge;
using One;
using One.MesReport;
using Warehouse.DAL.DashBoardDal;

namespace Warehouse.WebApi.Dashboard
{
    public partial class WorkshopPowerController : BaseController
    {
        /// <summary>
        /// The data access object is built when the controller is constructed, so every action on
        /// one instance shares it.
        /// </summary>
        private WorkshopPowerDal dao = new WorkshopPowerDal();

        /// <returns>数据</returns>
        [HttpPost, Route("api/dashboard/workshoppower/ixlevo")]
        public IHttpActionResult IxleVo(object input)
        {
            // The body of input is discarded, so callers cannot change these two values.
            return IxleVo(8, 30);
        }

        /// <returns>数据</returns>
        [HttpPost, Route("api/dashboard/workshoppower/mitevan")]
        public IHttpActionResult Mitevan(object input)
        {
            return Mitevan(7, 30);
        }

        /// <returns>数据</returns>
        [HttpPost, Route("api/dashboard/workshoppower/valnevik")]
        public IHttpActionResult Valnevik(object input)
        {
            return Valnevik(7, 30);
        }

        /// <returns>数据</returns>
        [HttpPost, Route("api/dashboard/workshoppower/mellador")]
        public IHttpActionResult Mellador(object input)
        {
            return Mellador(8, 0);
        }
    }
}
