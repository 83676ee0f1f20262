/*
 * Returns product information as JSON from a data access object, with no filtering by the request.
 */
using Apewer;
using Apewer.AspNetBridge;
using Warehouse.DAL.Config;

namespace Warehouse.WebApi.Config
{
    /// <summary>
    /// 产品信息维护
    /// </summary>
    public class ProductsController : ApiController
    {
     
        /// <summary>
        /// The controller creates one ProductsInfoDal with each controller instance and keeps it in
        /// a field.
        /// </summary>
        ProductsInfoDal DT = new ProductsInfoDal();

        /// <summary>
        /// 获取产品信息
        /// </summary>
        [Route("api/ProductsInfo/ProductsInfo"), HttpPost]
        public IHttpActionResult ProductsInfo(object para)
        {
            // The posted para is never read, so every request gets the same full result.
            var res = DT.ProductsInfo();
            return Json(res);
        }

    }
}
