/*
 * Serves multiple-test report queries as POST endpoints, each passing the posted search model to
 * one shared MultipleTest instance. QueryDataNew and QueryDataNewTM run the same pallet query. The
 * TM variant reshapes each row with a running key and a slash-separated visit date, then wraps the
 * rows via Success. The other endpoints return their query result as JSON unchanged.
 */
using Apewer.AspNetBridge;
using System;
using System.Collections.Generic;
using Warehouse.DAL.MultipleTest;
using Warehouse.WebApi.Model;

namespace SelvaNor.WebApi.Report
{
    [RoutePrefix("api/MultipleTestDetailNew")]
    public class MultipleTestDetailNewController : Warehouse.WebApi.BaseController
    {
        /// <summary>
        /// Created once per controller instance and shared by all four actions.
        /// </summary>
        MultipleTest multipletest = new MultipleTest();

        [Route("QueryDataNew")]
        [HttpPost]
        public IHttpActionResult QueryDataNew(MultipleTestDetailReportSeerchModel model)
        {
            var list = multipletest.QueryStockInfoByPalletNew(model);
            return Json(list);
        }
        [Route("QueryDataNewTM")]
        [HttpPost]
        public IHttpActionResult QueryDataNewTM(MultipleTestDetailReportSeerchModel model)
        {
            var list = multipletest.QueryStockInfoByPalletNew(model);
            // Anonymous objects have no nameable type, so the list holds them as dynamic.
            var list2 = new List<dynamic>();
            var key = 0;
            list.ForEach(x =>
            {
                // Incremented before the add, so keys start at 1: three rows get keys 1, 2 and 3.
                key++;
                list2.Add(new
                {
                    Key=key,
                    serial_nbr = x.serial_nbr,
                    wks_visit_date = x.wks_visit_date.Replace('-','/'),
                    wks_id = x.wks_id,
                    workorder = x.workorder,
                    pmax=x.pmax,
                    isc=x.isc,
                    voc=x.voc,
                    ipm=x.ipm,
                    vpm=x.vpm,
                    ff=x.ff,
                    rs=x.rs,
                    rsh=x.rsh,
                    eff=x.eff,
                    env_temp=x.env_temp,
                    tmod=x.tmod,
                    product_code=x.product_code
                });
            });
            // Unlike the other actions, the result goes through Success inside a rows property
            // rather than straight through Json.
            return Success(new { rows = list2 });
        }
        [Route("QuerySampleDataNew")]
        [HttpPost]
        public IHttpActionResult QuerySampleDataNew(MultipleTestDetailReportSeerchModel model)
        {
            var list = multipletest.QuerySampletNew(model);
            return Json(list);
        }
        [Route("QueryelDataNew")]
        [HttpPost]
        public IHttpActionResult QueryelDataNew(MultipleTestDetailReportSeerchModel model)
        {
            var list = multipletest.QueryeldataNew(model);

            return Json(list);
        }


    }
}
