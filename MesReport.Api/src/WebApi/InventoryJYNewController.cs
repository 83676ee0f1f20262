/*
 * Exposes two POST endpoints that read the same Location and Stock fields from an InventoryModel
 * and pass them to one InventoryJYDal. One endpoint runs the summary query and the other runs the
 * detailed query.
 */
using Apewer.AspNetBridge;
using Warehouse.WebApi.Model;
using Warehouse.DAL.Report;

namespace Warehouse.WebApi
{
    public class InventoryJYNewController : BaseController
    {
        /// <summary>
        /// Both actions of a controller instance share this DAL object.
        /// </summary>
        InventoryJYDal DT = new InventoryJYDal();
        
        [Route("api/InventoryJYReportNew/InventoryJYReportsNew")]
        [HttpPost]
        public IHttpActionResult QueryInfo(InventoryModel model)
        {
            var list = DT.InventoryJY(model.Location,model.Stock);
            return Json(list);
        }
        [Route("api/InventoryJYReportNew/InventoryDetailedNew")]
        [HttpPost]
        public IHttpActionResult Detailed(InventoryModel model)
        {
            var list = DT.InventoryDetailedJY(model.Location,model.Stock);
            return Json(list);
        }
    }
}
