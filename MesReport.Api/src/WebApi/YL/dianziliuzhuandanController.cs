/*
 * Serves electronic transfer-sheet traceability. One endpoint queries trace data by serial number,
 * and another returns images for a serial number and process code. Both endpoints use a shared
 * DataQueryDal and return its result as raw JSON.
 */
using Apewer;
using Apewer.AspNetBridge;
using System;
using System.Web;
using Warehouse.DAL.YL;
using Warehouse.WebApi;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi.YL
{
    /// <summary>
    /// 电子流转单追溯数据查询
    /// </summary>
    public class dianziliuzhuandanController : BaseController
    {
        private DataQueryDal DT = new DataQueryDal();

        /// <summary>
        /// 电子流转单追溯数据查询
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [Route("api/dianziDataQueryNew/dianziDataQuery"), HttpPost]
        public IHttpActionResult Dataquery(DianziModel model)
        {
            try
            {
                // A null or empty serial number is rejected before any query, with the 序列号不能为空
                // code and its 注释 text.
                if (string.IsNullOrEmpty(model.SerialNum))
                    return Failure((int)API.序列号不能为空, API.序列号不能为空.注释(), null);
                var resQuery2 = DT.Query2(model.SerialNum);

                return Json(resQuery2);
            }
            catch (Exception ex)
            {
                // This endpoint logs the exception under its own type before answering with
                // Failure, and the image endpoint does not.
                Logger.Write<dianziliuzhuandanController>(ex);
                return Failure(ex);
            }
        }


        /// <summary>
        /// 流水单图片展示
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [Route("api/dianziDataQueryNew/ImageQuery"), HttpPost]
        public IHttpActionResult Imagequery(DianziModel model)
        {
            try
            {
                // No serial number check is made here, so SerialNum and ProcessCode go to
                // QueryImage as received.
                var res = DT.QueryImage(model.SerialNum, model.ProcessCode);

                return Json(res);
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }

    }
}
