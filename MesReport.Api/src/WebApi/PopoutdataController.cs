/*
 * Exposes three POST endpoints that each read string fields from a dynamic request body, pass them
 * in a fixed order to one shared PopoutdataDal, and return the resulting list as JSON. The DAL
 * does all the querying; the controller only maps body properties to parameters.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Web;
using Apewer.AspNetBridge;
using Warehouse.DAL.Report;
using One.MesReport;
using Newtonsoft.Json;
using System.Data.OleDb;
using NPOI.XSSF.UserModel;
using Apewer;
using NPOI.HSSF.UserModel;


namespace Warehouse.WebApi
{
    public class PopoutdataController : ApiController
    {
          /// <summary>
          /// One DAL instance per controller instance, used by all three actions.
          /// </summary>
          PopoutdataDal DT = new PopoutdataDal();
        /// <summary>
        /// 模具
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        [Route("api/Popoutdata/Popoutdata")]
        [HttpPost]
        public IHttpActionResult Popoutdata(dynamic para)
        {
            string wk = para.workorder;
            string wkid = para.workshop;
            string field = para.field;
            // The DAL takes workshop first, then workorder, which is the reverse of the order they
            // are read above.
            List<dynamic> ContentList = DT.Popoutdata(wkid, wk, field);
            return Json(ContentList);

        }
        /// <summary>
        /// 产出查询
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        [Route("api/Produinc/Produinc")]
        [HttpPost]
        public IHttpActionResult Produinc(dynamic para)
        {
            string et = para.et;
            string bt = para.bt;
            string saleorder = para.saleorder;
            string station= para.station;
            string field = para.field;
            string wkid = para.workshop;
            string wk = para.workorder;

            // Arguments go as workshop, workorder, saleorder, station, then the begin time bt
            // before the end time et, with field last.
            List<dynamic> ContentList = DT.Produinc(wkid, wk, saleorder, station, bt, et,field);
            return Json(ContentList);

        }
        /// <summary>
        /// 产出查询--选调试
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        [Route("api/Produinc/Produinc2")]
        [HttpPost]
        public IHttpActionResult Produinc2(dynamic para)
        {
            string et = para.et;
            string bt = para.bt;
            string saleorder = para.saleorder;
            string station = para.station;
            string field = para.field;
            string wkid = para.workshop;
            string wksid = para.wksid;
            string wk = para.workorder;

            // The only extra input over Produinc is wksid, which goes between station and the time
            // range.
            List<dynamic> ContentList = DT.Produinc2(wkid, wk, saleorder, station, wksid, bt, et, field);
            return Json(ContentList);

        }
    }
}
