/*
 * Serves a packing-output report: raw container, lot and pallet inputs become quoted,
 * comma-separated lists, then go with the other filters to a DAL whose rows return as JSON.
 */
using Apewer.AspNetBridge;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using Warehouse.DAL.PackOutput;

namespace Warehouse.WebApi
{
    [RoutePrefix("api/PackOutput")]
    public class PackOutputController : Apewer.AspNetBridge.ApiController
    {
        PackOutput Pot = new PackOutput();
        //表单：包装产出统计
        [Route("QueryInfo")]//请求路径
        [HttpPost]
        public IHttpActionResult QueryInfo(dynamic para)
        {
           string begintime = para.begintime;
           string endtime = para.endtime;
           string checkno = para.checkno;
           string workshop = para.workshop;
           // Each whitespace character, line breaks included, becomes a space, so pasted lines
           // split like spaces; a missing field throws.
           string containerno= Regex.Replace((string)para.containerno , @"\s", " ");
           // Quotes are doubled first, then each space becomes a separator: C1 C2 gives 'C1','C2',
           // and two spaces in a row add an empty '' item.
           string containerno_ = "'" + containerno.Replace("'", "''").Replace(" ", "','") + "'";
           string lotno= Regex.Replace((string)para.lotno, @"\s", " ");
           string lotno_ = "'" + lotno.Replace("'", "''").Replace(" ", "','") + "'";
           string palletno= Regex.Replace((string)para.palletno, @"\s", " ");
           string palletno_ = "'" + palletno.Replace("'", "''").Replace(" ", "','") + "'";
           // Absent work orders stay null.
           List<string> workorder = para.workorder?.ToObject<List<string>>();
           List<Object> list = (List<Object>)Pot.QueryInfo(workshop, begintime, endtime, lotno_, containerno_, palletno_, checkno,workorder);
           return Json(list);
        }
        [Route("QueryStatus")]
        [HttpPost]
        public IHttpActionResult QueryStatus()
        {
            List<object> Mlist = Pot.QueryStatus();
            return Json(Mlist);
        }
    }
}
