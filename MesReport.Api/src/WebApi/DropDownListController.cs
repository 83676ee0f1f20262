/*
 * Provides four POST endpoints that take no input and return the lists from DropDownListDal as
 * JSON, to fill drop-down boxes.
 */
using Apewer.AspNetBridge;
using System.Collections.Generic;
using Warehouse.DAL.DropDownListDal;

namespace Warehouse.WebApi
{
    /// <summary>
    /// 下拉框
    /// </summary>
    public class DropDownListController : ApiController
    {
        /// <summary>
        /// One DAL instance, created with the controller, serves all four actions.
        /// </summary>
        private DropDownListDal DropDownListDal = new DropDownListDal();
        /// <summary>
        /// The routes sit under api/StockIn rather than this controller's name. Each L6 and L8 pair
        /// differs only in which DAL method it calls.
        /// </summary>
        [Route("api/StockIn/worksiteL6"), HttpPost]
        public IHttpActionResult worksiteL6()
        {
            List<object> list = DropDownListDal.worksiteL6();
            return Json(list);
        }
        [Route("api/StockIn/worksiteL8"), HttpPost]
        public IHttpActionResult worksiteL8()
        {
            List<object> list = DropDownListDal.worksiteL8();
            return Json(list);
        }
        [Route("api/StockIn/WorkShopL6"), HttpPost]
        public IHttpActionResult WorkShopL6()
        {
            List<object> list = DropDownListDal.WorkShopL6();
            return Json(list);

        }
        [Route("api/StockIn/WorkShopL8"), HttpPost]
        public IHttpActionResult WorkShopL8()
        {
            List<object> list = DropDownListDal.WorkShopL8();
            return Json(list);

        }
    }
}
