/*
 * Exposes POST report endpoints that read string fields from a dynamic request body, hand them to
 * a single LCLreportDal held by the controller, and return the rows it produces as JSON. Several
 * endpoints first turn a whitespace-separated list of work orders or pallet numbers into a quoted,
 * comma-separated list before passing it on. Every other filter goes to the data layer unchanged.
 */
using System;
using System.Text.RegularExpressions;
using Warehouse.DAL.WarehouseReport;

using System.Collections.Generic;
using Apewer.AspNetBridge;
using Apewer;
namespace Warehouse.WebApi.WarehouseReport {
    public class LCLReportController : Apewer.AspNetBridge.ApiController {
        /// <summary>
        /// Created once per controller instance and used by every endpoint below.
        /// </summary>
        LCLreportDal DT = new LCLreportDal();

        [Route("api/LCLreport/LCLReport")]
        [HttpPost]
        public IHttpActionResult LCLReport(dynamic para) {
            var StartDateTime = (string)para.StartDateTime;
            var EndDateTime = (string)para.EndDateTime;
            var powergrade = (string)para.powergrade;
            var palletno = (string)para.palletno;
            var state = (string)para.state;
            var containerno = (string)para.containerno;
            // All six filters are passed as received, with no list formatting, unlike the work
            // order and pallet filters elsewhere.
            List<object> Result = DT.LCL(StartDateTime, EndDateTime, powergrade, palletno, state, containerno);
            return base.Json<List<object>>(Result);
        }

        [Route("api/LCLreport/Tobeputinstorage")]
        [HttpPost]
        public IHttpActionResult Tobeputinstorage(dynamic para) {
            var StartDateTime = (string)para.StartDateTime;
            var EndDateTime = (string)para.EndDateTime;
            var locationname = (string)para.locationname;
            var type = (string)para.type;
            var pallet = (string)para.pallet;
            var name = (string)para.name;
            var containerno = (string)para.containerno;
            // Arguments go in the same order they were read, so the data layer receives location,
            // type, pallet, name, then container number.
            List<object> Result = DT.Tobeputinstorage(StartDateTime, EndDateTime, locationname, type, pallet, name, containerno);
            return base.Json<List<object>>(Result);
        }
        [Route("api/LCLreport/Tospellark")]
        [HttpPost]
        public IHttpActionResult Tospellark(dynamic para) {
            var StartDateTime = (string)para.StartDateTime;
            var EndDateTime = (string)para.EndDateTime;
            var workorder = (string)para.workorder;
            // Null becomes an empty string, and each whitespace character, including tabs and
            // newlines, becomes a single space, so pasted multi-line input splits like
            // space-separated input.
            workorder = System.Text.RegularExpressions.Regex.Replace(workorder ?? "", @"\s", " ");
            // Blank input stays empty. Otherwise single quotes are doubled, each space becomes a
            // quoted separator, and the whole is wrapped in quotes, so "W1 W2" becomes 'W1','W2'
            // and "A'B" becomes 'A''B'. Repeated or edge spaces yield empty items: "W1  W2"
            // becomes 'W1','','W2'.
            workorder = workorder.Trim() == "" ? "" : "'" + workorder.Replace("'", "''").Replace(" ", "','") + "'";
            var power_grade = (string)para.power_grade;
            var pallet_nbr = (string)para.pallet_nbr;
            pallet_nbr = System.Text.RegularExpressions.Regex.Replace(pallet_nbr ?? "", @"\s", " ");
            // Pallet numbers get the same list formatting as work orders, so "P1 P2" becomes
            // 'P1','P2'.
            pallet_nbr = pallet_nbr.Trim() == "" ? "" : "'" + pallet_nbr.Replace("'", "''").Replace(" ", "','") + "'";
            var product_code = (string)para.product_code;
            var final_grade = (string)para.final_grade;
            var current_grade = (string)para.current_grade;

            // Only workorder and pallet_nbr arrive as formatted lists; the grade and product
            // filters are passed raw.
            List<object> Result = DT.Tospellark(StartDateTime, EndDateTime, workorder, power_grade, pallet_nbr, product_code, final_grade, current_grade);
            return base.Json<List<object>>(Result);
        }

        /// <summary>
        /// 移动报表
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        [Route("api/LCLreport/tmovestocklog")]
        [HttpPost]
        public IHttpActionResult tmovestocklog(dynamic para) {
            var StartDateTime = (string)para.StartDateTime;
            var EndDateTime = (string)para.EndDateTime;
            var workorder = (string)para.workorder;
            var oldstoragelocationid = (string)para.oldstoragelocationid;
            var newstoragelocationid = (string)para.newstoragelocationid;
            var pallet = (string)para.pallet;
            pallet = System.Text.RegularExpressions.Regex.Replace(pallet ?? "", @"\s", " ");
            // Same normalization as above: "P1\nP2" is first turned into "P1 P2", then into
            // 'P1','P2'.
            pallet = pallet.Trim() == "" ? "" : "'" + pallet.Replace("'", "''").Replace(" ", "','") + "'";
            // Both storage location filters are passed unformatted, the old location before the
            // new one.
            List<object> Result = DT.tmovestocklog(StartDateTime, EndDateTime, oldstoragelocationid, newstoragelocationid, pallet);
            return base.Json<List<object>>(Result);
        }

        [Route("api/LCLreport/delcontainerlog")]
        [HttpPost]
        public IHttpActionResult delcontainerlog(dynamic para) {
            var StartDateTime = (string)para.StartDateTime;
            var EndDateTime = (string)para.EndDateTime;
            var container = (string)para.container;
            var pallet = (string)para.pallet;
            pallet = System.Text.RegularExpressions.Regex.Replace(pallet ?? "", @"\s", " ");
            // The container filter stays raw, and only the pallet list is quoted and
            // comma-separated.
            pallet = pallet.Trim() == "" ? "" : "'" + pallet.Replace("'", "''").Replace(" ", "','") + "'";
            List<object> Result = DT.delcontainerlog(StartDateTime, EndDateTime, container, pallet);
            return base.Json<List<object>>(Result);
        }
        [Route("api/LCLreport/returnstocklog")]
        [HttpPost]
        public IHttpActionResult returnstocklog(dynamic para) {
            var StartDateTime = (string)para.StartDateTime;
            var EndDateTime = (string)para.EndDateTime;
            var pallet = (string)para.pallet;
            pallet = System.Text.RegularExpressions.Regex.Replace(pallet ?? "", @"\s", " ");
            // A blank or missing pallet value becomes an empty string, which is what the data
            // layer receives here.
            pallet = pallet.Trim() == "" ? "" : "'" + pallet.Replace("'", "''").Replace(" ", "','") + "'";
            List<object> Result = DT.returnstocklog(StartDateTime, EndDateTime,  pallet);
            return base.Json<List<object>>(Result);
        }
    }
}
