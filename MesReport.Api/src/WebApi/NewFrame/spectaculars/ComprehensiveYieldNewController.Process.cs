/*
 * Reads the workshop from a POST body, fetches yield rows with one of two queries chosen by the
 * active profile name, and returns them as JSON under three labelled rate entries, where only the
 * first carries data.
 */
using System.Collections.Generic;
using Apewer.AspNetBridge;
using Warehouse.DAL.Report;
using One;
namespace Warehouse.WebApi.NewFrame.spectaculars
{
    /// <summary>
    /// 综合良率(工序
    /// </summary>
    public partial class ComprehensiveYieldNewController : ApiController
    {
        [Route("api/ComprehensiveYieldNew/ComprehensiveYieldNew2")]
        [HttpPost]
        public IHttpActionResult ComprehensiveYield2(dynamic para)
        {
            string wshort = para.workshop;

            List<object> res = new List<object>();
            // Profiles "dalnorix", "valbenex" and "sytatia" use ComprehensiveYieldNew3; every
            // other profile name falls to ComprehensiveYieldNew2.
            switch(OneProgram.ProfileName)
            {
                case "dalnorix":
                case "valbenex":
                case "sytatia":
                    res = DT.ComprehensiveYieldNew3(wshort);
                    break;
                default:
                    res = DT.ComprehensiveYieldNew2(wshort);
                    break;

            }
            

            List<object> li = new List<object>();
            li.Add(new
            {
                颜色 = "直 通 率",
                数据 = res,
            });
            // The second and third entries hold only a label, so their JSON objects have no 数据
            // field.
            li.Add(new
            {
                颜色 = "串 返 率",
            });
            li.Add(new
            {
                颜色 = "叠 返 率",
            });

            var result = new
            {
                车间 = wshort,
                生产线 = li,
            };

            return Json(result);
        }
    }
}
