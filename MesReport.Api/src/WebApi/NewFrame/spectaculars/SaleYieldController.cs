/*
 * Exposes four POST endpoints that each read a workshop value from the dynamic request body, pass
 * it to a data-access object and return that object's list as JSON. The capacity-proportion query
 * goes to SaleYieldDal. The stage-ratio, pallet-stock and order-by-area queries share one Order
 * instance.
 */
using System;
using System.Collections.Generic;
using Apewer;
using Apewer.AspNetBridge;
using Warehouse.DAL.spectaculars;
using Warehouse.DAL.Order;

namespace Warehouse.WebApi.NewFrame.spectaculars
{
    public class SaleYieldController : ApiController
    {
        /// <summary>
        /// 获取销售产能预估API
        /// </summary>
        private SaleYieldDal SaleYield = new SaleYieldDal();

        [Route("api/SaleYield/CapacityProportion")]
        [HttpPost]
        public IHttpActionResult WorkShopCapacity(dynamic para)
        {
            string workshop = Convert.ToString(para.workshop);
            List<Object> _return = SaleYield.SearchCapacityProportion(workshop);

            return Json(_return);
        }

        [Route("api/SaleYield/capacityratio")]
        [HttpPost]
        public IHttpActionResult capacityratio(dynamic para)
        {
            string workshop = Convert.ToString(para.workshop);
            // Every stage value comes from the nested capacityratio object, whose keys (frame,
            // ivtest, eltest, back) differ from the local names.
            string weld = Convert.ToString(para.capacityratio.weld);
            string laminate = Convert.ToString(para.capacityratio.laminate);

            string lamination = Convert.ToString(para.capacityratio.lamination);
            string FrameInspection = Convert.ToString(para.capacityratio.frame);

            string finishedInspection = Convert.ToString(para.capacityratio.laminatedInspection);
            string rinseInspection = Convert.ToString(para.capacityratio.rinse);

            string punchTest = Convert.ToString(para.capacityratio.ivtest);
            string electricalTest = Convert.ToString(para.capacityratio.eltest);

            string finished = Convert.ToString(para.capacityratio.complete);
            string steadyStateInspection = Convert.ToString(para.capacityratio.back);


            // Arguments are positional, and finishedInspection comes before FrameInspection
            // although it is read later, so reordering changes what FourHours receives.
            List<Object> _return = order.FourHours(workshop, weld, laminate,
                                     lamination, finishedInspection, FrameInspection,
                                     rinseInspection, punchTest, electricalTest,
                                     finished, steadyStateInspection);
            return Json(_return);
        }

        /// <summary>
        /// 销售条件
        /// </summary>
        private Order order = new Order();

        /// <summary>
        /// Field initialisers run before any action, so declaring order after capacityratio still
        /// leaves it ready there.
        /// </summary>
        [Route("api/saleCondition/saleCondition")]
        [HttpPost]
        public IHttpActionResult saleCondition(dynamic para)
        {
            // Direct assignment from dynamic converts at runtime, unlike the Convert.ToString
            // reads above.
            string workshop = para.workshop;
            List<Object> _return = order.QueryStockInfoByPallet(workshop);
            return Json(_return);
        }

        [Route("api/saleCondition/woCondition")]
        [HttpPost]
        public IHttpActionResult woCondition(dynamic para)
        {
            string workshop = para.workshop;
            List<Object> _return = order.QueryOrderInfoByArea(workshop);
            return Json(_return);
        }
    }
}
