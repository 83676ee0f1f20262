/*
 * Serves dynamic-board yield, capacity and power-distribution data over POST routes under
 * api/WeldSynthesizeNew. Each action reads workshop, time range, station and sometimes line from
 * the posted model. It forwards them to one method of the controller's data-access object and
 * serializes the result as JSON. Only the welding-by-line action parses its times and reports a
 * failure. The others pass strings through and have no try/catch, so data-layer exceptions
 * propagate to the framework.
 */
using Apewer.AspNetBridge;
using System.Data.SqlClient;
using Warehouse.WebApi.Model;
using System;
using One.MesReport;
using One.MesReport.Web;

namespace Warehouse.WebApi.NewFrame.dynamicboard
{
    public class WeldSynthesizeController : BaseController
    {

        /// <summary>
        /// Created with the controller instance and used by every action. The field carries its
        /// type's name, so calls such as WeldSynthesizeDal.ELYield go through this instance.
        /// </summary>
        private WeldSynthesizeDal WeldSynthesizeDal = new WeldSynthesizeDal();

        /// <summary>
        /// 焊接良率
        /// </summary>
        [Route("api/WeldSynthesizeNew/WeldSynthesize")]
        [HttpPost]
        public IHttpActionResult WeldSynthesize(YieldRateModel model)
        {
            // Argument order here is workshop, begin, end, station. The capacity actions below put
            // line and station before the times, so keep each call matched to its data-access
            // signature.
            var Data = WeldSynthesizeDal.WeldYieldRate(model.WorkShop, model.TestTimeBegin, model.TestTimeEnd,model.Station);
            // Unlike the sibling actions, the result is wrapped as a one-element array whose
            // single object holds it under yieldRate, so a client reads response[0].yieldRate.
            return Json(new object[] { new { yieldRate = Data } });
        }

        /// <summary>
        /// EL良率
        /// </summary>
        [Route("api/WeldSynthesizeNew/ELYield")]
        [HttpPost]
        public IHttpActionResult ELYield(YieldRateModel model)
        {
            var Data = WeldSynthesizeDal.ELYield(model.WorkShop, model.TestTimeBegin, model.TestTimeEnd, model.Station);

            return Json(Data);
        }
        /// <summary>
        /// HEL良率
        /// </summary>
        [Route("api/WeldSynthesizeNew/ELYieldHS")]
        [HttpPost]
        public IHttpActionResult ELYieldHS(YieldRateModel model)
        {
            var Data = WeldSynthesizeDal.ELYieldHS(model.WorkShop, model.TestTimeBegin, model.TestTimeEnd, model.Station);

            return Json(Data);
        }

        /// <summary>
        /// 层压良率
        /// </summary>
        [Route("api/WeldSynthesizeNew/LaminationYield")]
        [HttpPost]
        public IHttpActionResult LaminationYield(YieldRateModel model)
        {
            var Data = WeldSynthesizeDal.LaminationYield(model.WorkShop, model.TestTimeBegin, model.TestTimeEnd,model.Station);

            return Json(Data);
        }
        /// <summary>
        /// 层压工序良率
        /// </summary>
        [Route("api/WeldSynthesizeNew/LaminationcheckoutInfo")]
        [HttpPost]
        public IHttpActionResult LaminationcheckoutInfo(YieldRateModel model)
        {
            var Data = WeldSynthesizeDal.LaminationcheckoutInfo(model.WorkShop, model.TestTimeBegin, model.TestTimeEnd, model.Station);

            return Json(Data);
        }

        /// <summary>
        /// 层压直通率
        /// </summary>
        [Route("api/WeldSynthesizeNew/LaminationCheckoutRate")]
        [HttpPost]
        public IHttpActionResult LaminationCheckoutRate(YieldRateModel model)
        {
            // TimeBegin is compared as an exact string. "08:30:00" or "07:30:00" selects
            // LaminationCheckoutRate, while any other value, including "8:30:00" or null, falls to
            // LaminationCheckoutRate2 with the same five arguments.
            if (model.TimeBegin == "08:30:00" || model.TimeBegin == "07:30:00")
            {
                var Data = WeldSynthesizeDal.LaminationCheckoutRate(model.WorkShop, model.TestTimeBegin, model.TestTimeEnd, model.Station, model.TimeBegin);

                return Json(Data);
            }
            else
            {
                var Data = WeldSynthesizeDal.LaminationCheckoutRate2(model.WorkShop, model.TestTimeBegin, model.TestTimeEnd, model.Station, model.TimeBegin);

                return Json(Data);
            }
        }


        /// <summary>
        /// 层压直通率(不含表面功率片到明火)
        /// </summary>
        [Route("api/WeldSynthesizeNew/LaminationCheckoutRateBBYL")]
        [HttpPost]
        public IHttpActionResult LaminationCheckoutRateBBYL(YieldRateModel model)
        {
            // Calls LaminationCheckoutRate4 for every request with no branch on TimeBegin, which
            // is still forwarded.
            var Data = WeldSynthesizeDal.LaminationCheckoutRate4(model.WorkShop, model.TestTimeBegin, model.TestTimeEnd, model.Station, model.TimeBegin);

            return Json(Data);
        }



        /// <summary>
        /// 层压抑损良率
        /// </summary>
        [Route("api/WeldSynthesizeNew/LaminationCheckoutYLRate")]
        [HttpPost]
        public IHttpActionResult LaminationCheckoutYLRate(YieldRateModel model)
        {
            var Data = WeldSynthesizeDal.LaminationCheckoutYLRate(model.WorkShop, model.TestTimeBegin, model.TestTimeEnd, model.Station, model.TimeBegin);
            return Json(Data);
        }

        /// <summary>
        /// 功率分布
        /// </summary>
        [Route("api/WeldSynthesizeNew/PowerDistribute")]
        [HttpPost]
        public IHttpActionResult PowerDistribute(YieldRateModel model)
        {
            // Only workshop and the time range are passed; Station in the model is not used here.
            var Data = WeldSynthesizeDal.PowerDistribute(model.WorkShop, model.TestTimeBegin, model.TestTimeEnd);

            return Json(Data);
        }

        /// <summary>
        /// 各个产线层压良率
        /// </summary>
        [Route("api/WeldSynthesizeNew/LaminationYieldLine")]
        [HttpPost]
        public IHttpActionResult LaminationYieldLine(YieldRateLineModel model)
        {
            // Takes the same inputs as the workshop-level yield calls, plus LineId read from
            // YieldRateLineModel.
            var Data = WeldSynthesizeDal.LaminationYieldLine(model.WorkShop, model.TestTimeBegin, model.TestTimeEnd, model.Station,model.LineId);
        
            return Json(Data);
        }

		/// <summary>
		/// 各个产线IV良率趋势
		/// </summary>
		[Route("api/WeldSynthesizeNew/IVLaminationYieldLine")]
		[HttpPost]
		public IHttpActionResult IVLaminationYieldLine(YieldRateLineModel model)
		{
			var Data = WeldSynthesizeDal.IVLaminationYieldLine(model.WorkShop, model.TestTimeBegin, model.TestTimeEnd, model.Station, model.LineId);

			return Json(Data);
		}

		/// <summary>
		/// 工位瞬时产能趋势
		/// </summary>
		[Route("api/WeldSynthesizeNew/StationInstantCapacityLine")]
        [HttpPost]
        public IHttpActionResult StationInstantCapacity(InstantCapacityModel model)
        {
            var Data = WeldSynthesizeDal.StationInstantCapacity(model.WorkShop, model.LineId, model.Station, model.TestTimeBegin, model.TestTimeEnd);

            return Json(Data);
        }
		[Route("api/WeldSynthesizeNew/StationInstantCapacityLineBZ")]
		[HttpPost]
		public IHttpActionResult StationInstantCapacityBZ(InstantCapacityModel model)
		{
			// The BZ variant forwards only workshop, line and station, so any time range in the
			// posted model is ignored.
			var Data = WeldSynthesizeDal.StationInstantCapacityBZ(model.WorkShop, model.LineId, model.Station);

			return Json(Data);
		}

		/// <summary>
		/// 各个产线功率分布
		/// </summary>
		[Route("api/WeldSynthesizeNew/PowerDistributeLine")]
        [HttpPost]
        public IHttpActionResult PowerDistributeLine(YieldRateLineModel model)
        {
            // LineId sits second, before the times, unlike LaminationYieldLine where it is last.
            var Data = WeldSynthesizeDal.PowerDistributeLine(model.WorkShop, model.LineId,model.TestTimeBegin, model.TestTimeEnd);

            return Json(Data);
        }

        /// <summary>
        /// 焊接良率 按产线
        /// </summary>
        [Route("api/WeldSynthesizeNew/LineWeldingYield")]
        [HttpPost]
        public IHttpActionResult LineWeldingYield(LineWeldingRequestModel model)
        {
            // Both strings must parse with DateTime.TryParse under the server's current culture.
            // Only then are typed DateTime values sent to the data layer.
            if (DateTime.TryParse(model.TestTimeBegin, out DateTime dateBegin) && DateTime.TryParse(model.TestTimeEnd, out DateTime dateEnd))
            {
                var Data = WeldSynthesizeDal.LineWeldingYield(dateBegin, dateEnd);
                // This action uses the Success envelope rather than raw Json, so its response
                // shape differs from the sibling endpoints.
                return Success(Data);
            }
            else
            {
                // Reached when either time is missing or unparseable; a begin of "abc" fails here,
                // and the message asks for a valid time range.
                return Failure("请选择有效的时间区间");
            }
        }
    }
}
