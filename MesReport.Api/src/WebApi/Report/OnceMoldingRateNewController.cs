/*
 * Serves three POST endpoints that fetch first-pass molding and yield figures through one shared
 * data-access object and return them as JSON. The first reshapes the array of result lists it gets
 * back into named entries, the second picks a query by the running profile name, and the third
 * passes its inputs straight through.
 */
using System.Collections.Generic;
using System.Linq;
using Apewer.AspNetBridge;
using Warehouse.DAL.Report;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi.Report
{
    public class OnceMoldingRateNewController : BaseController
    {
        /// <summary>
        /// One instance per controller, used by all three actions.
        /// </summary>
        OnceMoldingRateDal OnceMoldingRateDal = new OnceMoldingRateDal();

        [HttpPost]
        [Route("api/OnceMoldingRateNew/OnceMoldingRate")]
        public IHttpActionResult ORDERS(OnceMoldingRateModel model)
        {
            // The array is read at indexes 0 to 2: index 0 holds detail rows, index 1 machine and
            // shift pairs, index 2 the list sent back as UPHH; fewer than three lists throws.
            List<dynamic>[] data = OnceMoldingRateDal.TwohoursHJ(model.Machine, model.WorkTime, model.WorkShop, model.TestTimeBegin, model.TestTimeEnd);
            List<object> DATETIME = new List<object>();
            List<object> DATETIME2 = new List<object>();
            foreach (var item in data[1])
            {
                // Keeps rows whose 机台 equals the pair's wks_id and whose shift_type matches.
                var data2 = data[0].Where(itemm => item.wks_id == itemm.机台 && item.shift_type == itemm.shift_type).Select(itemm => new
                {
                    复检数 = itemm.wks_visit_date,
                    缺陷总数 = itemm.Wks_Nbr,
                    NG总数 = itemm.Wks_Bad_Nbr,
                    OKpcs = itemm.CPL
                });
                DATETIME.Add(new
                {
                    shift_name = item.wks_id,
                    shift_type = item.shift_type,
                    UPH = data2
                }
            );
            }

            DATETIME2.Add(new
            {
                UPHH = data[2]
            }
           );
            // The response holds two entries: WKS with the raw index-0 rows and DATETIME wrapping
            // the index-2 list.
            List<object> DATA = new List<object>();
            DATA.Add(new
            {
                Name = "WKS",
                Value = data[0]
            });
            DATA.Add(new
            {
                Name = "DATETIME",
                Value = DATETIME2
            });
            return Json(DATA);
        }

        [HttpPost]
        [Route("api/OnceMoldingRateNew/OnceOKRateYL")]
        public IHttpActionResult OnceOKRateYL(OnceOKRateModel model)
        {
            var list = new List<object>[] { };
            // "tordedor" and "蠡县英利" both run the default query and reach the final return, while
            // any other profile returns from inside the switch.
            switch (One.OneProgram.ProfileName)
            {
                case "tordedor":
                    list = OnceMoldingRateDal.TwohoursHJDefault(model.WorkTime, model.TestTimeBegin, model.TestTimeEnd, model.WorkShop);
                    break;
                case "蠡县英利":
                    list = OnceMoldingRateDal.TwohoursHJDefault(model.WorkTime, model.TestTimeBegin, model.TestTimeEnd, model.WorkShop);
                    break;
                case "telratra":
                    var TJdata = OnceMoldingRateDal.TwohoursHJnewMITEVAN(model.WorkTime, model.TestTimeBegin, model.TestTimeEnd, model.WorkShop);
                    return Json(TJdata);
                default:
                    var data = OnceMoldingRateDal.TwohoursHJ(model.WorkTime, model.TestTimeBegin, model.TestTimeEnd, model.WorkShop);
                    return Json(data);
            }

            return Json(list);
        }

        [HttpPost]
        [Route("api/OnceMoldingRateNew/ATwoYL")]
        public IHttpActionResult ATwoYL(OnceOKRateModel model)
        {
            // Hands the four model fields to the data layer unchanged.
            var data = OnceMoldingRateDal.ATwoYL(model.WorkTime, model.TestTimeBegin, model.TestTimeEnd, model.WorkShop);
            return Json(data);
        }
    }
}
