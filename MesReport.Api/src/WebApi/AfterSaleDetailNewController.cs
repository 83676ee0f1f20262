/*
 * Looks up after-sale detail rows for one or more product serial numbers posted in the body. The
 * serial string is reshaped and handed to the data-access object. An empty result becomes a
 * failure reply, and any exception becomes a failure reply too.
 */
using Apewer.AspNetBridge;
using Warehouse.DAL.AfterSaleDetail;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi
{
    public class AfterSaleDetailNewController : BaseController
    {
        private AfterSaleDetailDal DT = new AfterSaleDetailDal();

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [Route("api/AfterSaleDetailNew/QueryDataNew"), HttpPost]
        public IHttpActionResult QueryData(AfterSaleDetailModel model)
        {
            try
            {
                // Doubles each apostrophe and turns each comma into quote-comma-quote, so "A1,B2"
                // becomes "A1','B2" before the data-access query gets it. A null SerialNum throws
                // here and is returned by the catch below.
                var sn = model.SerialNum.Replace("'", "''").Replace(",", "','");
                var listData = DT.QueryData(sn);
                // An empty result is a failure with the message "no data", not a success with an
                // empty list.
                if (listData.Count == 0)
                {
                    return Failure("无数据");
                }
                else
                {
                    return Success(new { data = listData });

                }
            }
            catch (System.Exception e)
            {
                return Failure(e);
            }
        }

        public class AfterSaleDetailModel
        {
            /// <summary>
            ///产品SN
            /// </summary>
            public string SerialNum { get; set; }
        }

    }
}
