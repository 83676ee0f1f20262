/*
 * Handles a POST request that reads filter fields from a dynamic JSON body and turns the workOrder
 * value, a JSON array string, into a list of quoted values. It passes that list and the other
 * filters to QualityDal.CellPower and returns the result as JSON.
 */
using System;
using Newtonsoft.Json.Linq;
using Warehouse.DAL;
using Apewer;
using Apewer.Web;
using Apewer.Web.Routes;
using Apewer.AspNetBridge;
using Warehouse.DAL.Report;
using Warehouse;
using Apewer.IO;
using Apewer.Web.Jsons;
namespace Warehouse.WebApi
{
    [RoutePrefix("api/QualityReport")]
    public class QualityController : Apewer.AspNetBridge.ApiController
    {
        /// <summary>
        /// Created with the controller, so every call on one controller instance uses the same
        /// QualityDal.
        /// </summary>
        private QualityDal dao = new QualityDal();

        [HttpPost]
        [Route("CellPower")]
        public IHttpActionResult CellPower(dynamic input)
        {
            string start = Extensions.GetText(input.start);
            string end = Extensions.GetText(input.end);
            string equip = Extensions.GetText(input.size);
            string supplier = Extensions.GetText(input.supplier);
            string cell = Extensions.GetText(input.eff);
            string num = Extensions.GetText(input.gy);
            string wlist = Extensions.GetText(input.workOrder);

            string powerMin = Extensions.GetText(input.powerMin);
            string powerMax = Extensions.GetText(input.powerMax);
            string areaCode = Extensions.GetText(input.areaCode);
            // An empty or whitespace workOrder gives an empty array, so names2 stays "". A
            // non-array JSON value makes the cast throw.
            JArray it = (string.IsNullOrWhiteSpace(wlist) ? null : (JArray)Newtonsoft.Json.JsonConvert.DeserializeObject(wlist)) ?? new JArray();
            string names2 = "";
            for (int l = 0; l < it.Count; l++)
            {
                // Only the last element gets no trailing comma, so ["A","B'C"] becomes 'A','B''C'.
                if (l == it.Count - 1)
                {
                    names2 = names2 + "'" + it[l].ToString().Replace("'", "''") + "'";
                }
                else
                {
                    names2 = names2 + "'" + it[l].ToString().Replace("'", "''") + "',";
                }
            }
            // The arguments are positional, so their order must match the QualityDal.CellPower
            // signature.
            return Json(dao.CellPower(start,
                         end,
                          equip,
                          supplier,
                          cell,
                          num,
                          names2,
                          powerMin,
                          powerMax,
                          areaCode));
        }
    }
}
