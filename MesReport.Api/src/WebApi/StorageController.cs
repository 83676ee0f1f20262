/*
 * Handles a POST to api/StorageReport/StorageReports by reading filters from a dynamic JSON body,
 * turning the container and pallet number fields into quoted, comma-separated lists, passing
 * everything to StorageReportDAL.Storage and returning its rows as JSON.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Apewer.AspNetBridge;
using Warehouse.DAL.Report;

namespace Warehouse.WebApi
{
    public class StorageController : ApiController
    {
        StorageReportDAL DT = new StorageReportDAL();

        [Route("api/StorageReport/StorageReports"), HttpPost]
        public IHttpActionResult StorageReport(dynamic para)
        {
            string bt = para.bt;
            string et = para.et;
            string name = para.name;
            string locationname = para.locationname;
            // Each whitespace character becomes one space, so the split below yields one entry per
            // space, and two spaces in a row give an empty entry.
            string containerno = Regex.Replace((string)para.containerno, @"\s", " ");
            // Single quotes are doubled before splitting, so "A1 B'2" becomes 'A1','B''2'.
            containerno = "'" + containerno.Replace("'", "''").Replace(" ", "','") + "'";
            string palletno = Regex.Replace((string)para.palletno, @"\s", " ");
            palletno = "'" + palletno.Replace("'", "''").Replace(" ", "','") + "'";
            string workorder = para.workorder;
            string saleorder = para.saleorder;
            string workshop = para.workshop;
            string serial = para.serial;
            string final_grade = para.final_grade;
            string power_grade = para.power_grade;
            // The argument order differs from the read order: the grades come before workorder.
            List<object> result = DT.Storage(bt, et, name, locationname, containerno,
                palletno, final_grade, power_grade, workorder, saleorder, workshop, serial);
            return Json(result);
        }
    }
}
