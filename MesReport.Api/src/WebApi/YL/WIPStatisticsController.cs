/*
 * Exposes two POST endpoints that read filter fields from a dynamic request body as strings, pass
 * them to one shared WIPStatisticsDal instance and return the resulting list as JSON.
 */
using Apewer.AspNetBridge;
using Newtonsoft.Json;
using System.Collections.Generic;
using Warehouse.DAL.YL;
namespace Warehouse.WebApi.YL
{
    public class WIPStatisticsController : ApiController
    {
        private WIPStatisticsDal DT = new WIPStatisticsDal();

        [Route("api/WIPStatistics/StationNbrAndGoing"), HttpPost]
        public IHttpActionResult QueryInfo(dynamic para)
        {
            string wo = para.workorder;
            string sale = para.saleorder;
            string ws = para.workshop;
            string be = para.behintime;
            string end = para.endtime;
            // The DAL takes the time range first and then workshop, workorder and saleorder, which
            // is not the order they are read above.
            List<object> types = DT.StationNbrAndGoing(be, end, ws, wo, sale);
            return Json(types);
        }

        
        [Route("api/WIPStatistics/Produinc"), HttpPost]
        public IHttpActionResult Produinc(dynamic para)
        { 
            string wo = para.workorder;
            string sale = para.saleorder;
            string ws = para.workshop;
            string bt = para.bt;
            string et = para.et;
            string field = para.field;
            // Here the order is workshop, workorder, saleorder, then the time range and field.
            List<object> types = DT.Produinc(ws,wo,sale,bt,et,field);
            return Json(types);
        }

    }
}
