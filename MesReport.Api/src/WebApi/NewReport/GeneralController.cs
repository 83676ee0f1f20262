/*
 * Serves HTTP GET endpoints under api/general that return option lists for work orders, suppliers,
 * sizes, production lines, defect groups, defect types and return values, each read through one
 * shared GeneralDal. Every action follows the same pattern: it calls a single DAL method, wraps
 * the result with the base controller's Success, and on any exception logs it and returns Failure
 * with a fixed message. GetWoOption and GetLineOption take an optional areaCode query value, which
 * defaults to an empty string and is passed to the DAL unchanged. The actions share no state apart
 * from the logger and the DAL field, so they can be called in any order.
 */
using System;
using Apewer.AspNetBridge;
using NLog;
using Warehouse.DAL.Report;

namespace Warehouse.WebApi.NewReport
{
    public class GeneralController : BaseController
    {
        /// <summary>
        /// Logger named after this class, used only inside the catch blocks.
        /// </summary>
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A single DAL object created with the controller and used by all of its actions.
        /// </summary>
        private readonly GeneralDal _general = new GeneralDal();

        [HttpGet]
        [Route("api/general/getWoOption")]
        public IHttpActionResult GetWoOption(string areaCode = "")
        {
            try
            {
                // When the query omits areaCode, the empty string reaches GetWoList as is, and the
                // DAL decides how to treat it.
                var data = _general.GetWoList(areaCode);
                return Success(data);
            }
            catch (Exception ex)
            {
                // The message and stack trace are joined with "--" into one log entry before the
                // exception is passed on to Failure.
                _logger.Error(ex.Message + "--" + ex.StackTrace);
                // The second argument is a fixed text for this endpoint, while the exception
                // carries the details.
                return Failure(ex, "获取工单失败");
            }
        }

        // GET api/<controller>
        [HttpGet]
        [Route("api/general/getSupplier")]
        public IHttpActionResult getSupplier()
        {
            try
            {
                var data = _general.GetSupplierList();
                return Success(data);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message + "--" + ex.StackTrace);
                return Failure(ex, "获取电池片厂家失败");
            }
        }

        // GET api/<controller>
        [HttpGet]
        [Route("api/general/getSize")]
        public IHttpActionResult getSize()
        {
            try
            {
                var data = _general.GetSizeList();
                return Success(data);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message + "--" + ex.StackTrace);
                return Failure(ex, "获取电池片规格失败");
            }
        }

        // GET api/<controller>
        [HttpGet]
        [Route("api/general/getLineOption")]
        public IHttpActionResult GetLineOption(string areaCode = "")
        {
            try
            {
                // Uses the same optional areaCode handling as GetWoOption.
                var data = _general.GetLines(areaCode);
                return Success(data);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message + "--" + ex.StackTrace);
                return Failure(ex, "获取产线失败");
            }
        }

        // GET api/<controller>
        [HttpGet]
        [Route("api/general/getDefectGroup")]
        public IHttpActionResult getDefectGroup()
        {
            try
            {
                var data = _general.GetDefectGroup();
                return Success(data);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message + "--" + ex.StackTrace);
                return Failure(ex, "获取不良大类失败");
            }
        }

        // GET api/<controller>
        [HttpGet]
        [Route("api/general/getDefectType")]
        public IHttpActionResult getDefectType()
        {
            try
            {
                var data = _general.GetDefectType();
                return Success(data);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message + "--" + ex.StackTrace);
                return Failure(ex, "获取不良小类失败");
            }
        }

        // GET api/<controller>
        [HttpGet]
        [Route("api/general/getReturnvalueOption")]
        public IHttpActionResult GetReturnvalueOption()
        {
            try
            {
                var data = _general.GetReturnvalueList();
                return Success(data);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message + "--" + ex.StackTrace);
                // This is the last action, and it follows the same log-then-Failure pattern as the
                // rest.
                return Failure(ex, "获取位置失败");
            }
        }
    }
}
