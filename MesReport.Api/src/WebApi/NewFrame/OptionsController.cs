/*
 * Handles a POST request by fetching the options report list from a data-access object held per
 * controller instance and returning it as JSON.
 */
using Apewer.AspNetBridge;
using Warehouse.DAL.Report;
using System.Collections.Generic;


namespace Warehouse.WebApi.NewFrame
{
    public class OptionsController : BaseController
    {
        OptionsDal DT = new OptionsDal();

        [Route("api/Optiona/OptionList")]
        [HttpPost]

        public IHttpActionResult Fragment()
        {
            List<object> on = DT.OptionReport();
           return Json(on);
        }
    }
}
