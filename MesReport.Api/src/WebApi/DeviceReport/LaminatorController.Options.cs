/*
 * Exposes HTTP POST endpoints that check the request model and hand it to one shared data-access
 * object. The results come back wrapped by the base controller's Success or Failure helpers. Each
 * action catches exceptions raised by the query and turns them into a Failure response.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Warehouse.DAL.Report.DeviceDal;
using Warehouse.Models;
using Warehouse.Models.DeviceModel;
using Apewer.AspNetBridge;

namespace Warehouse.WebApi.DeviceReport
{
    public partial class LaminatorController : BaseController
    {
        /// <summary>
        /// Created with the controller instance and shared by all five actions below.
        /// </summary>
        private LaminatorDal _laminatorDal = new LaminatorDal();

        [HttpPost]
        [Route("api/laminator/GetLaminatorOption")]
        public IHttpActionResult GetLaminatorOption(GetLaminatorOptionModel model)
        {
            try
            {
                List<object> list = new List<object>();
                // Both codes must be non-empty. Otherwise the request fails before any query runs.
                if (string.IsNullOrEmpty(model.AreaCode) || string.IsNullOrEmpty(model.ProcessCode))
                {
                    return Failure("参数异常");
                }
                // Each row becomes an object with string ID and Text taken from wks_id and
                // wks_desc. A null in either field throws on ToString, and the catch turns that
                // into a Failure.
                _laminatorDal.GetLaminatorOption(model).ForEach(x => list.Add(new { ID = x.wks_id.ToString(), Text = x.wks_desc.ToString() }));

                // The list is nested under a data property. The welder actions below, except
                // GetWelderGroupByWksId, pass the query result directly.
                return Success(new { data = list });
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }

        [HttpPost]
        [Route("api/Welder/GetWelderGroupByWks")]
        public IHttpActionResult GetWelderGroupByWksId(GetWelderGroupByWksIdModel model)
        {
            // The parsed values are discarded, so the data layer receives the original strings.
            // Because the check short-circuits, EndTime is not parsed when BeginTime already
            // fails.
            if (!DateTime.TryParse(model.BeginTime, out var time) || !DateTime.TryParse(model.EndTime, out var time2))
            {
                return Failure("请选择时间");
            }
            try
            {
                var data = _laminatorDal.GetWelderGroupByWksId(model);
                return Success(new { data = data });
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }

        [HttpPost]
        [Route("api/Welder/GetWelderGroupByPeriod")]
        public IHttpActionResult GetWelderGroupByPeriod(GetWelderGroupByPeriodModel model)
        {
            // Only checks that Datetime parses. The model itself goes to the query unchanged.
            if (!DateTime.TryParse(model.Datetime, out var time))
            {
                return Failure("请选择时间");
            }
            try
            {
                var data = _laminatorDal.GetWelderGroupByPeriod(model);
                return Success(data);
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }

        [HttpPost]
        [Route("api/Welder/GetWelderGroupByDate")]
        public IHttpActionResult GetWelderGroupByDate(GetWelderGroupByDateModel model)
        {
            try
            {
                // There is no input check here, so bad parameters surface only as query exceptions
                // turned into Failure.
                var data = _laminatorDal.GetWelderGroupByDate(model);
                return Success(data);
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }

        [HttpPost]
        [Route("api/Welder/GetWelderStation")]
        public IHttpActionResult GetWelderStation(GetWelderStationModel model)
        {
            try
            {
                var data = _laminatorDal.GetWelderStation(model);
                return Success(data);
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }
    }
}
