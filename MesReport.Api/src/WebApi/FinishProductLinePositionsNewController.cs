/*
 * Exposes one POST endpoint that passes seven filter fields of a FininshProductModel to
 * FinishProductLinePositionsDal and returns the resulting list through Json.
 */
namespace Warehouse.WebApi
{
    using Apewer.AspNetBridge;
    using global::Warehouse.DAL.Report;
    using global::Warehouse.WebApi.Model;


    public class FinishProductLinePositionsNewController : BaseController
    {
        FinishProductLinePositionsDal DT = new FinishProductLinePositionsDal();

        [Route("api/FinishProductLinePositionsNew/FinishProductLinePositionsNew")]
        [HttpPost]
        public IHttpActionResult Repair(FininshProductModel model)
        {
            // The filters are passed by position, so their order must match the parameter order of
            // the DAL method.
            var list = DT.FinishProductLinePositions(model.WorkShop, model.Sales, model.Status, model.WorkOrder, model.Containerno, model.Palletno, model.Serialno);
            return Json(list);
        }
    }
}
