/*
 * Handles one POST route that copies five string fields from the dynamic request body into
 * StoreIssueDAL.StoreIssue in a fixed order and returns the result as JSON.
 */
using Warehouse.DAL.Report;
using Apewer.AspNetBridge;

namespace Warehouse.WebApi
{
    public class StoreIssueController : ApiController
    {

        StoreIssueDAL DT = new StoreIssueDAL();
        [Route("api/StoreIssue/StoreIssue"), HttpPost]
        public IHttpActionResult Repair(dynamic para)
        {
            string bt = para.bt;
            string et = para.et;
            string part_nbr = para.part_nbr;
            string workorder = para.workorder;
            string lot_nbr = para.lot_nbr;
            // All five arguments are strings, so this order must match StoreIssue's parameter
            // order; a swap still compiles.
            var tlist = DT.StoreIssue(bt, et, part_nbr, workorder, lot_nbr);
            return Json(tlist);
        }
    }
}
