/*
 * Exposes four GET endpoints under api/board that pass area and line codes straight to an
 * IvService and wrap its result with Success. Each request creates and disposes its own service.
 * The first two endpoints return from inside the using block, while the last two store the result
 * and return after disposal.
 */
using Apewer.AspNetBridge;
using One.MesReport.Boards;
using One.MesReport.Statistics;

namespace Warehouse.WebApi
{
    /// <summary>
    /// 产量报表
    /// </summary>
    public class IVBoardController : BaseController
    {

        /// <summary>
        /// IV产量分布
        /// </summary>
        [HttpGet]
        [Route("api/board/ivdistribution")]
        public IHttpActionResult IVDistribution(string areaCode)
        {
            using (var db = new IvService())
            {
                // areaCode is not checked here; null or empty values reach the service as they
                // are.
                var data = db.GetAreaIVInfo(areaCode);
                return Success(data);
            }
        }

        /// <summary>
        /// IV不良分布
        /// </summary>
        [HttpGet]
        [Route("api/board/ivdefdistribution")]
        public IHttpActionResult IVDefDistribution(string areaCode)
        {
            using (var db = new IvService())
            {
                var data = db.GetAreaIVDefectInfo(areaCode);
                return Success(data);
            }
        }

        /// <summary>
        /// 达标产量
        /// </summary>
        [HttpGet]
        [Route("api/board/ivstandardproduction")]
        public IHttpActionResult IVStandardProduction(string areaCode, string lineId)
        {
            // The placeholder object is always replaced. Success is called only after the service
            // is disposed, so data is used outside the using block.
            object data = new object();
            using (var db = new IvService())
            {
                data = db.GetIVStandard(areaCode, lineId);
            }
            return Success(data);
        }

        /// <summary>
        /// 低于标准产量
        /// </summary>
        [HttpGet]
        [Route("api/board/ivlowproduction")]
        public IHttpActionResult IVLowProduction(string areaCode, string lineId)
        {
            object data = new object();
            using (var db = new IvService())
            {
                data = db.GetIVLow(areaCode, lineId);
            }
            return Success(data);
        }

    }
}
