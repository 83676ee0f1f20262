/*
 * Exposes one POST endpoint that forwards the machine, workshop and test-time range from the
 * request to FragmentationRateDal.Fragmentation and returns its list through Json.
 */
using Apewer.AspNetBridge;
using Warehouse.DAL.Report;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi
{
    public class FragmentationRateNewApiController : BaseController
    {
        /// <summary>
        /// Each controller instance creates its own DAL object.
        /// </summary>
        FragmentationRateDal DT = new FragmentationRateDal();
        
        [Route("api/FragmentationRateNew/FragmentationRate")]
        [HttpPost]
        public IHttpActionResult Fragment(OnceFragmentationRateModel model)
        {
            var list = DT.Fragmentation(model.Machine,model.WorkShop,model.TestTimeBegin,model.TestTimeEnd);
            return Json(list);
        }

       
    }
}
