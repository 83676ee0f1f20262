/*
 * Handles a POST that looks up work-order finish-status rows through scp.QueryInfo, filtered by
 * the model's work order, sales, customer and test-time range. Each row becomes an anonymous
 * object: its fields are copied as strings, and its pipe-delimited grade and test-power values are
 * split into three named columns each. The list is returned through Success, and any exception,
 * including one raised by a single row, is returned through Failure.
 */
namespace Warehouse.WebApi
{
    using System;
    using System.Collections.Generic;
    using Apewer.AspNetBridge;
    using Newtonsoft.Json;
    using Warehouse;
    using System.Web;
    using global::Warehouse.WebApi.Model;
    using Apewer;

    [RoutePrefix("api/WOFinishStatusNew")]
    public partial class WOFinsihStatusNewController :BaseController
    {
        //改版后的工单状态
        [Route("QueryInfoNew")]
        [HttpPost]
        public IHttpActionResult QueryInfoNew(WOFinsihStatusModel model)
        {
            try
            {
                var list = scp.QueryInfo(model.WorkOrder, model.Sales, model.Customer, model.TestTimeBegin, model.TestTimeEnd);
                List<object> knowledges = new List<object>();
                list.ForEach(x =>
                {
                    // Positional split: a gradeqty of "10|5|2" gives A=10, B=5, C=2, and fewer
                    // than three parts makes the indexing below throw, which ends the whole
                    // request in the catch.
                    string[] gradeqty = x.gradeqty.Split('|');
                    // The same positional rule applies to testpower, which feeds ZG, LH and HC in
                    // that order.
                    string[] testpower = x.testpower.Split('|');
                    knowledges.Add(new
                    {
                        create_date = x.create_date.ToString() ?? "-",
                        firstlottime = x.firstlottime.ToString() ?? "-",
                        customer = x.customer.ToString() ?? "-",
                        sale_order = x.sale_order.ToString() ?? "-",
                        workorder = x.workorder.ToString() ?? "-",
                        firstlot = x.firstlot.ToString() ?? "-",
                        product_code = x.product_code.ToString() ?? "-",
                        plan_qty = x.plan_qty.ToString() ?? "-",
                        laminationqty = x.laminationqty.ToString() ?? "-",
                        ZKT = x.ZKT.ToString() ?? "-",
                        QXT = x.QXT.ToString() ?? "-",
                        cell_supplier_desc = x.cell_supplier_desc.ToString() ?? "-",//电芯供应商
                        cell_uop = x.cell_uop.ToString() ?? "-",
                        A = gradeqty[0] ?? "-",
                        B = gradeqty[1] ?? "-",
                        C = gradeqty[2] ?? "-",
                        ZG = testpower[0] ?? "-",
                        LH = testpower[1] ?? "-",
                        HC = testpower[2] ?? "-"
                    });
                });

                // The list is sent under the key knowledges.
                return Success(new { knowledges=knowledges});
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }
    }
}
