/*
 * Handles a POST whose dynamic body carries a workshop and a line id, wraps each in quotes, passes
 * both to the report data layer and returns its result as JSON.
 */
using Apewer;
using Apewer.AspNetBridge;
using Apewer.Source;
using System;
using System.Runtime.Remoting;
using Warehouse.DAL;
using Warehouse.DAL.Report;

namespace Warehouse.WebApi.NewFrame.spectaculars
{
    public partial class ComprehensiveYieldNewController : ApiController
    {
        private global::Warehouse.DAL.Report.ComprehensiveYieldDal DT = new global::Warehouse.DAL.Report.ComprehensiveYieldDal(); 
        [Route("api/ComprehensiveYieldFinalYieldNew/ComprehensiveYieldFinalYieldLineNew")]
        [HttpPost]
        public IHttpActionResult ComprehensiveYieldFinalYieldLine(dynamic para)
        {
            // Any single quotes are removed, then two quote characters go on each side, so "W'1"
            // becomes ''W1''.
            string workshop = "''" + Convert.ToString((object)para.workshop).Replace("'", "") + "''";
            string line = "''" + Convert.ToString((object)para.line_id).Replace("'", "") + "''";
            // Workshop goes first, then line.
            var data = DT.ComprehensiveYieldFinalYieldNewLine(workshop, line);
            return Json(data);
        }
    }
}
