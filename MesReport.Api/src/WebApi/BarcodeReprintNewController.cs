/*
 * Returns barcode reprint records filtered by work order, serial number and a test-time range.
 * Each row the data-access object returns is copied into a fixed six-field shape, with any null
 * field shown as "-". The list is returned as a success reply, and any exception becomes a failure
 * reply.
 */
using Apewer.AspNetBridge;
using System.Collections.Generic;
using Warehouse.DAL.BarcodeReprint;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi
{
    public class BarcodeReprintNewController : BaseController
    {
        private BarcodeReprintDal DT = new BarcodeReprintDal();


        /// <summary>
        /// 条码补打
        /// </summary>
        [Route("api/BarcodeReprintNew/Reprint"), HttpPost]
        public IHttpActionResult Reprint(BarcodeReprintModel model)
        {
            try
            {
                // The four filters from the body go to the data-access object as given, and the
                // controller does no checks on them.
                var listData = DT.Reprint(model.WorkOrder, model.SerialNum, model.TestTimeBegin, model.TestTimeEnd);
                var l = new List<object>();
                if (listData.Count > 0)
                {
                    // Rows are read as dynamic, so a missing property fails at run time and lands
                    // in the catch below.
                    listData.ForEach((dynamic x) =>
                    {
                        var obj = new
                        {
                            serial_nbr = x.serial_nbr?.ToString() ?? "-",
                            workorder = x.workorder?.ToString() ?? "-",
                            create_date = x.create_date?.ToString() ?? "-",
                            op_id = x.op_id?.ToString() ?? "-",
                            pc_id = x.pc_id?.ToString() ?? "-",
                            Reason = x.Reason?.ToString() ?? "-"
                        };
                        l.Add(obj);
                    });
                }
                // Unlike the after-sale query, no rows still gives a success reply, whose data is
                // an empty list.
                return Success(new { data = l });
            }
            catch (System.Exception e)
            {
                return Failure(e);
            }
        }
    }
}
