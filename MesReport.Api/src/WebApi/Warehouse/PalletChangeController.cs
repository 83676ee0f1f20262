/*
 * Web API endpoints that take lot numbers from a posted JSON body and pass them to a data-access
 * object created with each controller instance. Change reports its outcome as a DataMessage status
 * and message pair. QueryLot returns the query result as JSON without that wrapper.
 */
namespace Warehouse.WebApi.Warehouse
{
    using System;
    using System.Net.Http;
    using global::Warehouse.DAL;
    using Apewer;
    using Newtonsoft.Json;
    using System.Web;
    using Apewer.Mis;

    using Apewer.AspNetBridge;
    using Apewer.AspNetBridge.MIS;
    using System.Data.SqlClient;

    using global::Warehouse.DAL.PalletChange;
    using global::Warehouse.DAL.LCL;
    public class PalletChangeController : ApiController
    {
        PalletChangeMSDal PalletChangeObj = new PalletChangeMSDal();
        LCLMSDal LCLMSDalObj = new LCLMSDal();

        [HttpPost, Route("api/PalletChange/Change")]
        public IHttpActionResult Change(dynamic para)
        {
            try
            {
                string oldLot = para.oldlot.ToString();
                string newLot = para.newlot.ToString();
                // Change signals success only by returning the exact string "success"; any other
                // string is passed back to the caller as the failure message.
                string s = PalletChangeObj.Change(oldLot, newLot);
                if (s == "success")
                    return Json(new DataMessage<string, string>("success", ""));
                else
                    return Json(new DataMessage<string, string>("fail", s));
            }
            catch (Exception ex)
            {
                // Any exception, including a missing oldlot or newlot field, becomes a "fail"
                // result carrying the full exception text.
                return Json(new DataMessage<string, string>("fail", ex.ToString()));
            }
        }

        [HttpPost, Route("api/PalletChange/QueryLot")]
        public IHttpActionResult QueryLot(dynamic para)
        {
            // With no try/catch here, a missing lot field throws out of the action.
            string lot = para.lot.ToString();
            return Json(PalletChangeObj.QueryLot(lot));
        }
    }
}
