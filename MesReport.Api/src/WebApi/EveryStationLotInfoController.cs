/*
 * Forwards a POST body, kept as a dynamic object, to EveryStationLotInfo.Station_capacity and
 * returns the result as JSON.
 */
using Apewer.AspNetBridge;
using Warehouse.DAL.EveryStationLotInfo;

namespace Warehouse.WebApi
{
    public class EveryStationLotInfoController : ApiController
    {
        EveryStationLotInfo YBSAE = new EveryStationLotInfo();
        #region  各站次批次信息报表
        /// <summary>
        /// 各站次批次信息报表
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        [Route("api/EveryStationLotInfo/Station_capacity"), HttpPost]
        public IHttpActionResult Station_capacity(dynamic para)
        {
            // Because para is dynamic, this call binds at run time, and only the DAL reads its
            // fields.
            var list = YBSAE.Station_capacity(para);
            return this.Json(list);
        } 
        #endregion
    }
}
